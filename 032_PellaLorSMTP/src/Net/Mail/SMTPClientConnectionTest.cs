/*
 * Tests an SMTP endpoint by running a mail transaction for an empty plain mail with a fixed
 * placeholder sender and recipient, and judging the server's replies. ProcessResponse sets the
 * result on a positive completion reply, removes the handled reply from the receive buffer and
 * sends QUIT. TestConnection returns the flag once SendEmail returns.
 */
namespace PellaLor.SMTP.Net.Mail
{
    using System;
    using System.Net.Sockets;

    using PellaLor.Common.Datatypes;
    using PellaLor.Common.Net.Mail;

    internal sealed class SMTPClientConnectionTest : SMTPClientEx
    {
        private const String DEFAULT_MAIL_ADDRESS = "<noreply_testconnection@mailtest.example>";

        private static readonly IMail EMPTY_MAIL = ObjectContainer.ResolveSingleton<MailFactory>().CreatePlainMail();

        /// <summary>
        /// Stays false unless a positive completion reply arrives; each instance starts with false.
        /// </summary>
        private Boolean _testResult;

        static SMTPClientConnectionTest()
        {
            // This connection should never release its eml
            EMPTY_MAIL.Eml.AddReference();
        }

        internal SMTPClientConnectionTest(String server, Int32 port)
            : base(server, port) { }

        internal SMTPClientConnectionTest(System.Net.IPAddress address, Int32 port)
            : base(address, port) { }

        internal Boolean TestConnection()
        {
            base.SendEmail(DEFAULT_MAIL_ADDRESS, DEFAULT_MAIL_ADDRESS, EMPTY_MAIL);
            return this._testResult;
        }

        protected override Boolean ProcessResponse(int startIndex, int endIndex, byte markerCount, int resultCode)
        {
            Boolean isCompleted = false;
            if (base.TransactionState == SMTPTransactionStateEnum.Established)
            {
                // A positive completion reply in the Established state already counts as success
                // and ends the test.
                if (GetReplyType(resultCode) == ReplyCodeTypeEnum.CompletionPositive)
                {
                    this._testResult = true;
                    isCompleted = true;
                }
            }
            else if (base.TransactionState == SMTPTransactionStateEnum.MailSent)
            {
                // After the mail is sent, any reply ends the test; only a positive completion sets
                // the result, so a rejection leaves it false.
                if (GetReplyType(resultCode) == ReplyCodeTypeEnum.CompletionPositive)
                {
                    this._testResult = true;
                }

                isCompleted = true;
            }


            if (isCompleted)
            {
                // Removes the handled reply from the buffer before the session is ended with QUIT.
                base.RecieveBuffer.Remove(startIndex, endIndex);
                startIndex = Int32.MinValue;

                // Exit session politely
                base.SendQuit();
            }

            return base.ProcessResponse(startIndex, endIndex, markerCount, resultCode);
        }
    }
}
