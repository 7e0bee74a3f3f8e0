/*
 * Sends one mail per call over an SMTP connection and writes every outgoing command and every
 * server reply to the outbound log, tagged with an inbound and an outbound transaction ID.
 * SendEmail stores those IDs before it hands the transaction to the base client. The SendData and
 * ProcessResponse overrides are called during that transaction, so they log with the current pair
 * of IDs. A Failed or RelayDenied result adds the client's error text to the log. A keep-alive
 * entry on the shared TaskTimer is cancelled when a send starts and when the object is disposed.
 */
namespace PellaLor.SMTP.Net.Mail
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using PellaLor.Common;
    using PellaLor.Common.Net.Mail;
    using PellaLor.Common.Reflection;
    using PellaLor.Common.Threading;
    using PellaLor.SMTP.Diagnostics;

    internal sealed class SMTPOutboundTransactionClientEx
        : SMTPClientEx
    {
        #region CONSTANTS

        /// <summary>
        /// 25 seconds; the keep-alive entry comes due this long after it is scheduled.
        /// </summary>
        private const int KEEPALIVE_INTERVAL_MILLISECONDS = 25000;

        #endregion

        #region DATA MEMBERS

        /// <summary>
        /// Pending keep-alive entry on TaskTimer.Current, or null when none is scheduled.
        /// </summary>
        private TaskTimer.TaskItem _keepAliveTaskItem;

        private bool _keepConnectionAlive;
        private long _inboundTransactionID;
        private long _outboundTransactionID;

        #endregion

        #region CONSTRUCTORS & DESTRUCTORS

        internal SMTPOutboundTransactionClientEx(IPAddress address, int port)
            : base(address, port)
        {

        }

        internal SMTPOutboundTransactionClientEx(
                IPAddress address,
                int port,
                int socketSendTimeout,
                int socketReceiveTimeout)
            : base(
                address,
                port,
                socketSendTimeout,
                socketReceiveTimeout)
        {

        }

        /// <summary>
        /// Finalizer path: calls Dispose(false), so a pending keep-alive entry is taken off the
        /// shared timer even when Dispose was never called.
        /// </summary>
        ~SMTPOutboundTransactionClientEx()
        {
            Dispose(false);
        }

        #endregion

        #region PUBLIC METHODS

        public SMTPClientStatusEnum SendEmail(
                IMail mail,
                string from,
                List<string> recipients,
                long inboundTransactionID,
                long outboundTransactionID,
                bool keepConnectionAlive,
                int socketSendTimeout,
                int socketReceiveTimeout)
        {
            // Any pending keep-alive entry is cancelled before the connection is used for a new
            // transaction.
            StopKeepAlive();

            // These fields must be set before the base SendEmail runs, because SendData and
            // ProcessResponse read them while the transaction is in progress.
            _inboundTransactionID = inboundTransactionID;
            _outboundTransactionID = outboundTransactionID;
            _keepConnectionAlive = keepConnectionAlive;

            SMTPClientStatusEnum status = SendEmail(
                                                from,
                                                recipients,
                                                mail,
                                                socketSendTimeout,
                                                socketReceiveTimeout);

            if (status == SMTPClientStatusEnum.Failed
                || status == SMTPClientStatusEnum.RelayDenied)
            {
                if (SMTPOutboundLog.Enabled)
                {
                    // A null ErrorMessages logs nothing; an empty string is logged as a
                    // placeholder text so the failure still leaves an entry.
                    string message = ErrorMessages;

                    if (message != null)
                    {
                        SMTPOutboundLog.LogSMTPEvent(
                                        message.Length > 0 ? message : "Unspecified error message",
                                        _inboundTransactionID,
                                        _outboundTransactionID,
                                        SMTPLog.CommunicationDirectoryEnum.OutboundServer);
                    }
                }
            }

            return status;
        }

        #endregion

        #region INTERNALS - SMTPClientSSLSocketEx

        /// <summary>
        /// Logs the outgoing bytes, tagged OutboundServer, before they are passed to the base
        /// socket send, so the log order follows the wire order.
        /// </summary>
        protected override void SendData(byte[] buffer, int offset, int length)
        {
            if (SMTPOutboundLog.Enabled)
            {
                SMTPOutboundLog.LogSMTPEvent(
                                    buffer,
                                    offset,
                                    length,
                                    _inboundTransactionID,
                                    _outboundTransactionID,
                                    SMTPLog.CommunicationDirectoryEnum.OutboundServer);
            }

            base.SendData(buffer, offset, length);
        }

        /// <summary>
        /// Logs the reply text taken from RecieveBuffer, tagged InboundServer, and then lets the
        /// base class decide the result, so logging never changes how a reply is handled.
        /// </summary>
        protected override bool ProcessResponse(int startIndex, int endIndex, byte markerCount, int resultCode)
        {
            if (SMTPOutboundLog.Enabled)
            {
                SMTPOutboundLog.LogSMTPEvent(
                                    RecieveBuffer.Substring(startIndex, endIndex - markerCount),
                                    _inboundTransactionID,
                                    _outboundTransactionID,
                                    SMTPLog.CommunicationDirectoryEnum.InboundServer);
            }

            return base.ProcessResponse(startIndex, endIndex, markerCount, resultCode);
        }

        #endregion

        #region INTERNALS

        /// <summary>
        /// Skipped while the process is shutting down; the field then keeps its value.
        /// </summary>
        private void StopKeepAlive()
        {
            if (_keepAliveTaskItem != null && Configuration.ShutdownFlag == false)
            {
                TaskTimer.Current.RemoveTaskItem(_keepAliveTaskItem);

                _keepAliveTaskItem = null;
            }
        }

        /// <summary>
        /// Replaces any pending entry with a new one due KEEPALIVE_INTERVAL_MILLISECONDS from now,
        /// so at most one entry exists per client.
        /// </summary>
        private void StartKeepAlive()
        {
            StopKeepAlive();

            _keepAliveTaskItem = new TaskTimer.TaskItem(
                                        DateTime.Now.AddMilliseconds(KEEPALIVE_INTERVAL_MILLISECONDS),
                                        new NoParamDelegate(OnKeepAliveCallback));
            TaskTimer.Current.AddTaskItem(_keepAliveTaskItem);
        }

        /// <summary>
        /// The field is cleared first because this entry has already fired, so the StopKeepAlive
        /// call inside StartKeepAlive does not try to remove it. The new entry makes the callback
        /// repeat every 25 seconds until it is stopped.
        /// </summary>
        private void OnKeepAliveCallback()
        {
            _keepAliveTaskItem = null;

            StartKeepAlive();
        }

        /// <summary>
        /// Removes the timer entry before the base class releases the connection.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            StopKeepAlive();

            base.Dispose(disposing);
        }

        #endregion
    }
}
