/*
 * Keeps a process-wide pool of idle outbound SMTP transaction clients, keyed by IP address and
 * port, so that open clients can be reused. GetSMTPClient hands out a pooled client for the same
 * endpoint or builds a new one. ReleaseSMTPClient puts a client back and subscribes to its close
 * event, so client_OnClose can drop it from the pool if it closes while idle. Every access to the
 * list happens under one write lock. Disposal disposes all pooled clients and nulls the list.
 */
using System;
using System.Net;
using System.Collections.Generic;
using PellaLor.Common.Datatypes;
using PellaLor.SMTP.Net.Mail;
using PellaLor.Common.Threading;
using PellaLor.Common.Net.Mail;

namespace PellaLor.SMTP.Processing
{
    internal sealed class SMTPClientProvider : ISingleton, IDisposable
    {
        #region Fields

        private readonly IReaderWriterLock SyncObject;        
        /// <summary>
        /// Idle clients only; each entry stores the endpoint beside the client so lookups need not
        /// query the client.
        /// </summary>
        private List<Triplet<IPAddress, Int32, SMTPOutboundTransactionClientEx>> _smtpClientList;
        private static readonly SMTPClientProvider _instance;

        #endregion

        #region Construction & Destruction

        static SMTPClientProvider()
        {
            _instance = new SMTPClientProvider();
        }

        private SMTPClientProvider()
        {
            SyncObject          = new MonitorReaderWriterLock();
            _smtpClientList     = new List<Triplet<IPAddress, Int32, SMTPOutboundTransactionClientEx>>();

            // Registration lets the singleton disposer call Dispose according to DisposeStrategy.
            SingletonDisposer.Current.Register(this);
        }

        ~SMTPClientProvider()
        {
            Dispose(false);
        }

        #endregion

        #region Methods

        public SMTPOutboundTransactionClientEx GetSMTPClient(IPAddress address, Int32 port, Int32 socketSendTimeout, Int32 socketReceiveTimeout)
        {
            using (ReaderWriterLockManager lockManger = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Write))
            {
                // The cached count is safe because the loop returns right after its only removal.
                for (Int32 i = 0, count = _smtpClientList.Count; i != count; ++i)
                {
                    Triplet<IPAddress, Int32, SMTPOutboundTransactionClientEx> triplet = _smtpClientList[i];
                    // The first client whose address and port both match is taken; there is no
                    // other ranking among duplicates.
                    if (triplet.First.Equals(address) && triplet.Second.Equals(port))
                    {
                        // Removing hands ownership to the caller, so a second request for the same
                        // endpoint cannot get the same client.
                        _smtpClientList.RemoveAt(i);
                        // Unsubscribing stops a close during use from reaching the pool, and
                        // avoids a second handler being attached when the client is released
                        // again.
                        triplet.Third.OnClose -= new SMTPClientEx.OnSMTPClientClose(client_OnClose);

                        // Timeouts are reapplied because a reused client keeps the values from its
                        // previous caller.
                        triplet.Third.SendTimeout       = socketSendTimeout;
                        triplet.Third.ReceiveTimeout    = socketReceiveTimeout;

                        return triplet.Third;
                    }
                }
            }

            // Built outside the lock when no idle client matches.
            return new SMTPOutboundTransactionClientEx(address, port, socketSendTimeout, socketReceiveTimeout);
        }

        public void ReleaseSMTPClient(SMTPOutboundTransactionClientEx client)
        {
            using (ReaderWriterLockManager lockManger = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Write))
            {
                // No duplicate check is made, so the same client released twice appears twice.
                _smtpClientList.Add(new Triplet<IPAddress, Int32, SMTPOutboundTransactionClientEx>(client.IPAddress, client.Port, client));
                client.OnClose += new SMTPClientEx.OnSMTPClientClose(client_OnClose);
            }
        }

        private void client_OnClose(SMTPClientEx sender)
        {
            using (ReaderWriterLockManager lockManger = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Write))
            {
                for (Int32 i = 0, count = _smtpClientList.Count; i != count; ++i)
                {
                    Triplet<IPAddress, Int32, SMTPOutboundTransactionClientEx> triplet = _smtpClientList[i];
                    // Reference equality is used because several pooled clients may share one
                    // endpoint.
                    if (Object.ReferenceEquals(triplet.Third, sender))
                    {
                        _smtpClientList.RemoveAt(i);
                        // Required: after RemoveAt the cached count is stale and continuing would
                        // index past the end.
                        break;
                    }
                }
            }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(Boolean disposing)
        {
            using (ReaderWriterLockManager rlm = new ReaderWriterLockManager(this.SyncObject, ReaderWriterLockTypeEnum.Write))
            {
                // A null list means disposal already ran, so later calls do nothing.
                if (this._smtpClientList != null)
                {
                    foreach (Triplet<IPAddress, Int32, SMTPOutboundTransactionClientEx> triplet in this._smtpClientList)
                    {
                        triplet.Third.Dispose();
                    }

                    this._smtpClientList.Clear();
                    this._smtpClientList = null;
                }
            }
        }

        #endregion

        #region ISingleton Members

        /// <summary>
        /// Specifies the strategy for disposing the singleton
        /// </summary>
        public SingletonDisposeStrategyEnum DisposeStrategy
        {
            get { return SingletonDisposeStrategyEnum.CallOnceATexitExecutionAborting; }
        }

        #endregion

        #region Properties

        internal static SMTPClientProvider Current
        {
            get { return _instance; }
        }

        #endregion
    }
}
