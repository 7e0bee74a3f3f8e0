/*
 * Extends the base SMTP client so that outgoing data and incoming responses are written to the
 * outbound protocol log, tagged with the inbound and outbound transaction IDs of the current
 * message. SendEmail stores those IDs in fields before it calls the base send, and the SendData
 * and ProcessResponse overrides read them from there. The keep-alive methods schedule a timer item
 * every 25 seconds, and SendEmail and Dispose cancel any pending item first.
 */
using System;
using System.Collections.Generic;
using System.Net;

using PellaLor.Common;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Net.Sockets.SSL;
using PellaLor.Common.Threading;
using PellaLor.MailGateway.Diagnostics;

namespace PellaLor.MailGateway.Net.Mail
{
    sealed internal class SMTPOutboundTransactionClientEx : SMTPClientEx
    {
        /// <summary>
        /// 25 * 1000 = 25000 ms, the distance from the current UTC time at which StartKeepAlive
        /// schedules its item.
        /// </summary>
        private const Int32 KEEPALIVE_INTERVAL_MILLISECONDS = 25 * 1000;
        private TaskItem _keepAliveTaskItem;
        private Int64 _inboundTransactionID;
        private Int64 _outboundTransactionID;

        internal SMTPOutboundTransactionClientEx(IPAddress address, Int32 port)
            : base(address, port)
        {
        }

        internal SMTPOutboundTransactionClientEx(IPAddress address, Int32 port, SSLSecurityTypeEnum securityType)
            : base(address, port, securityType)
        {
        }

        internal SMTPOutboundTransactionClientEx(IPAddress address, Int32 port
            , Int32 socketSendTimeout, Int32 socketReceiveTimeout)
            : base(address, port, socketSendTimeout, socketReceiveTimeout)
        {
        }

        internal SMTPOutboundTransactionClientEx(IPAddress address, Int32 port
            , Int32 socketSendTimeout, Int32 socketReceiveTimeout, SSLSecurityTypeEnum securityType)
            : base(address, port, socketSendTimeout, socketReceiveTimeout, securityType)
        {
        }

        ~SMTPOutboundTransactionClientEx()
        {
            Dispose(false);
        }

        #region SendEmail

        /// <summary>
        /// Sends an e-mail to the remote server
        /// </summary>
        /// <returns>The status of the send operation</returns>
        public SMTPClientStatusEnum SendEmail(IMail mail, String from, List<String> recipients
            , Int64 inboundTransactionID, Int64 outboundTransactionID, Boolean keepConnectionAlive
            , Int32 socketSendTimeout, Int32 socketReceiveTimeout)
        {
            StopKeepAlive();
            // The IDs are kept in fields so the logging overrides can read them. They hold the
            // last message's values until the next SendEmail call.
            _inboundTransactionID = inboundTransactionID;
            _outboundTransactionID = outboundTransactionID;
            SMTPClientStatusEnum result = base.SendEmail(from, recipients, mail, socketSendTimeout, socketReceiveTimeout);

            // ErrorMessages is logged only when logging is on and the send ended with OK or
            // ConnectionClosed, and a null value is skipped. Other results are returned without
            // this extra entry.
            if (result == SMTPClientStatusEnum.OK || result == SMTPClientStatusEnum.ConnectionClosed)
            {
                if (MailGatewaySMTPProtocolOutboundLog.Enabled)
                {
                    String data = this.ErrorMessages;
                    if (data != null)
                    {
                        MailGatewaySMTPProtocolOutboundLog.LogSMTPEvent(data, _inboundTransactionID
                            , _outboundTransactionID, MailGatewaySMTPProtocolLog.CommunicationDirectoryEnum.Outgoing);
                    }
                }
            }

            return result;
        }
        #endregion SendEmail

        protected override void SendData(Byte[] buffer, Int32 offset, Int32 length)
        {
            if (MailGatewaySMTPProtocolOutboundLog.Enabled)
            {
                MailGatewaySMTPProtocolOutboundLog.LogSMTPEvent(buffer, offset, length, _inboundTransactionID
                    , _outboundTransactionID, MailGatewaySMTPProtocolLog.CommunicationDirectoryEnum.Outgoing);
            }

            base.SendData(buffer, offset, length);
        }

        protected override Boolean ProcessResponse(Int32 startIndex, Int32 endIndex, Byte markerCount
            , Int32 resultCode)
        {
            if (MailGatewaySMTPProtocolOutboundLog.Enabled)
            {
                // Logs the response text from the receive buffer, starting at startIndex, before
                // the base class handles the response. Logging does not change the returned
                // result.
                MailGatewaySMTPProtocolOutboundLog.LogSMTPEvent(this.RecieveBuffer.Substring(startIndex
                    , endIndex - markerCount), _inboundTransactionID, _outboundTransactionID
                    , MailGatewaySMTPProtocolLog.CommunicationDirectoryEnum.Incoming);
            }

            return base.ProcessResponse(startIndex, endIndex, markerCount, resultCode);
        }

        #region KeepAlive stuff

        private void StopKeepAlive()
        {
            // During shutdown, no item is removed and the field keeps its reference. When no item
            // is scheduled, the call does nothing.
            if (_keepAliveTaskItem != null && !Configuration.ShutdownFlag)
            {
                TaskTimer.Current.RemoveTaskItem(_keepAliveTaskItem);
                _keepAliveTaskItem = null;
            }
        }

        private void StartKeepAlive()
        {
            StopKeepAlive();
            _keepAliveTaskItem = new TaskItem(DateTime
                .UtcNow.AddMilliseconds(KEEPALIVE_INTERVAL_MILLISECONDS), OnKeepAliveCallback);

            TaskTimer.Current.AddTaskItem(_keepAliveTaskItem);
        }

        private void OnKeepAliveCallback()
        {
            // The fired item is cleared first so that the StopKeepAlive call inside StartKeepAlive
            // does not try to remove it from the timer. Rescheduling then makes the cycle repeat
            // every 25 seconds until it is stopped.
            _keepAliveTaskItem = null;
            StartKeepAlive();
        }

        protected override void Dispose(bool disposing)
        {
            // Cancels the scheduled item before the base dispose, so the timer is left holding no
            // item for a disposed client.
            StopKeepAlive();
            base.Dispose(disposing);
        }
        #endregion KeepAlive stuff
    }
}
