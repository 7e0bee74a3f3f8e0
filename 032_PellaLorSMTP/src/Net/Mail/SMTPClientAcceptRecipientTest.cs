/*
 * Probes whether an SMTP server will accept a recipient. TestConnection sends an empty mail from
 * the given sender and returns the outcome that ProcessResponse recorded while the server replied.
 * ProcessResponse runs once per reply. A transmit error at the hello, sender or recipient step
 * sets unknown, and any other non-positive reply sets false. Only a positive reply to the
 * recipient sets true. Once the recipient reply arrives, it is cut from the receive buffer and the
 * probe sends QUIT.
 */
using System.Net;
using System.Net.Sockets;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Threading;

namespace PellaLor.SMTP.Net.Mail
{
    internal sealed class SMTPClientAcceptRecipientTest : SMTPClientEx
    {
        private static readonly IMail EMPTY_MAIL;
        /// <summary>
        /// Starts as unknown, and later steps overwrite it: a rejected hello followed by an
        /// accepted recipient ends as true.
        /// </summary>
        private TriState _testResult;
        internal SMTPClientAcceptRecipientTest(IPAddress address, int port) : base(address, port)
        {
            _testResult = TriState.eUnknown;
        }
        /// <summary>
        /// Returns whatever ProcessResponse last stored before SendEmail returned. If no recipient
        /// reply was seen, that is the hello or sender outcome, or the initial unknown.
        /// </summary>
        internal TriState TestConnection(string from, string recipient)
        {
            SendEmail(from, recipient, EMPTY_MAIL);
            return _testResult;
        }

        protected override bool ProcessResponse(int startIndex, int endIndex, byte markerCount, int resultCode)
        {
            ReplyCodeTypeEnum replycodetype = GetReplyType(resultCode);
            // Extended hello replies are ignored, so a rejected EHLO alone never changes the
            // result.
            if (TransactionState == SMTPTransactionStateEnum.tsExtendedHelloResponseReceived)
            {
                //do nothing
            }
            else if (TransactionState == SMTPTransactionStateEnum.tsHelloResponseReceived)
            {
                if (replycodetype == ReplyCodeTypeEnum.eTransmitError)
                {
                    _testResult = TriState.eUnknown;
                }
                else if(replycodetype != ReplyCodeTypeEnum.ePositiveImmidiate)
                {
                    _testResult = TriState.eFalse;
                }
            }
            else if (TransactionState == SMTPTransactionStateEnum.tsMailFromResponseReceived)
            {
                if (replycodetype == ReplyCodeTypeEnum.eTransmitError)
                {
                    _testResult = TriState.eUnknown;
                }
                else if (replycodetype != ReplyCodeTypeEnum.ePositiveImmidiate)
                {
                    _testResult = TriState.eFalse;
                }
            }
            else if (TransactionState == SMTPTransactionStateEnum.tsRecipientResponseReceived)
            {
                if (replycodetype == ReplyCodeTypeEnum.ePositiveImmidiate)
                {
                    _testResult = TriState.eTrue;
                }
                else if (replycodetype == ReplyCodeTypeEnum.eTransmitError)
                {
                    _testResult = TriState.eUnknown;
                }
                else
		        {
                    _testResult = TriState.eFalse;
                }

                //remove the message, since we don't care about it!
                RecieveBuffer.Remove(startIndex, endIndex);
                // The base handler receives int.MinValue in place of the removed reply's start
                // index.
                startIndex = int.MinValue;

                    SendQuit();
            }


            return base.ProcessResponse(startIndex, endIndex, markerCount, resultCode);
        }

        static SMTPClientAcceptRecipientTest()
        {
            // All probes share one empty plain mail, created once; it should never release its eml.
            EMPTY_MAIL = ObjectContainer.ResolveSingleton<MailFactory>().CreatePlainMail();
            EMPTY_MAIL.Eml.AddReference();
        }
    }
}
