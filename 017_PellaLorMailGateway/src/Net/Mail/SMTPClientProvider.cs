/*
 * Keeps a pool of idle outbound SMTP clients, each stored with the IP address and port it connects
 * to, behind one lock used by every method that touches the list. A caller takes a client with
 * GetSMTPClient, which removes and returns the first pooled client for that address and port or
 * builds a new one. The caller hands it back with ReleaseSMTPClient, which adds it again and
 * subscribes to its close event. A pooled client that closes removes itself through
 * client_OnClose, and Dispose disposes every pooled client and drops the list.
 */
using System;
using System.Collections.Generic;
using System.Net;

using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Net.Sockets;
using PellaLor.Common.Net.Sockets.SSL;
using PellaLor.Common.Threading;
using static PellaLor.Common.Configuration;

namespace PellaLor.MailGateway.Net.Mail
{
    /// <summary>
    /// Provider that can serve the need for SMTP connection pooling
    /// </summary>
    sealed internal class SMTPClientProvider : ISingleton, IDisposable
    {
        #region Singleton pattern
        private static readonly SMTPClientProvider _instance = new SMTPClientProvider();

        internal static SMTPClientProvider Current
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// This object registers itself on construction, so Dispose can be called on shutdown if it has not been called earlier
        /// </summary>
        public SingletonDisposeStrategyEnum DisposeStrategy
        {
            get
            {
                return SingletonDisposeStrategyEnum.SelfRegisterOnSingletonConstruction;
            }
        }

        #endregion Singleton pattern

        /// <summary>
        /// The sync object for interacting with the underlying list
        /// </summary>
        private readonly IReaderWriterLock SyncObject = new MonitorReaderWriterLock();

        /// <summary>
        /// The 3-tuple is First = The IP Address, Second = The port and Third = the SMTP client.
        /// </summary>
        private List<Triplet<IPAddress, Int32, SMTPOutboundTransactionClientEx>> _smtpClientList
            = new List<Triplet<IPAddress, Int32, SMTPOutboundTransactionClientEx>>();

        /// <summary>
        /// Default c'tor
        /// </summary>
        private SMTPClientProvider()
        {
            // Without this registration, the pooled clients would be disposed only by an explicit
            // Dispose call or by the finalizer.
            SingletonDisposer.Current.Register(this);
        }

        /// <summary>
        /// D'tor
        /// </summary>
        ~SMTPClientProvider()
        {
            Dispose(false);
        }

        /// <summary>
        /// Returns an SMTP client from the client store. If no client exists in the store a new client will be
        /// created.
        /// </summary>
        public SMTPOutboundTransactionClientEx GetSMTPClient(IPAddress address, Int32 port, Int32 socketSendTimeout
            , Int32 socketReceiveTimeout)
        {
            // The lookup and the removal both run inside the provider's lock. The loop returns
            // from inside the using block, and the lock is released on that path too.
            using (ReaderWriterLockManager manager = new ReaderWriterLockManager(SyncObject
                , ReaderWriterLockTypeEnum.UpgradableReader))
            {
                // Count is read once, and this stays correct after RemoveAt only because the
                // method returns straight away. Entries are searched in insertion order, so with
                // two idle clients for one endpoint, the one released earlier is handed out first.
                for (Int32 index = 0, listLength = _smtpClientList.Count; index != listLength; index++)
                {
                    Triplet<IPAddress, Int32, SMTPOutboundTransactionClientEx> triplet = _smtpClientList[index];
                    if (triplet.First.Equals(address))
                    {
                        if (triplet.Second.Equals(port))
                        {
                            // A client that is handed out leaves the pool, so its close handler is
                            // detached, and the caller's timeouts replace those of the previous
                            // user. Example: a client released for address A, port 25 is returned
                            // by GetSMTPClient(A, 25, ...), while GetSMTPClient(A, 587, ...) finds
                            // no match and builds a new client.
                            _smtpClientList.RemoveAt(index);
                            triplet.Third.OnClose -= new SMTPClientEx.OnSMTPClientClose(client_OnClose);
                            triplet.Third.SendTimeout = socketSendTimeout;
                            triplet.Third.ReceiveTimeout = socketReceiveTimeout;
                            return triplet.Third;
                        }
                    }
                }
            }

            // Reached only when no pooled client matched. Only the exact value Enabled selects
            // explicit TLS. Otherwise any set ZPAEnabled, ITEnabled or ScanTestEnabled bit selects
            // implicit TLS, and every other value gives a plain connection.
            UseExplicitTLSEnum tls = Configuration.UseExplicitTLS;
            if (tls == UseExplicitTLSEnum.Enabled)//Use explicit
            {
                return new SMTPOutboundTransactionClientEx(address, port, socketSendTimeout, socketReceiveTimeout
                    , SSLSecurityTypeEnum.Explicit) { UseTLSIfAvailable = false };
            }
            else if ((tls & UseExplicitTLSEnum.ZPAEnabled) == UseExplicitTLSEnum.ZPAEnabled
                    || (tls & UseExplicitTLSEnum.ITEnabled) == UseExplicitTLSEnum.ITEnabled
                    || (tls & UseExplicitTLSEnum.ScanTestEnabled) == UseExplicitTLSEnum.ScanTestEnabled)//Use implicit TLS.
            {
                return new SMTPOutboundTransactionClientEx(address, port, socketSendTimeout, socketReceiveTimeout
                    , SSLSecurityTypeEnum.Implicit) { UseTLSIfAvailable = false };
            }
            else//Do not use TLS
            {
                return new SMTPOutboundTransactionClientEx(address, port, socketSendTimeout, socketReceiveTimeout);
            }
        }

        /// <summary>
        /// Releases an existing SMTP client into the client store
        /// </summary>
        public void ReleaseSMTPClient(SMTPOutboundTransactionClientEx client)
        {
            // No duplicate check is made, so releasing the same client twice adds two entries for
            // it. The address and port are taken from the client itself, so a later GetSMTPClient
            // for that endpoint finds it.
            using (ReaderWriterLockManager manager = new ReaderWriterLockManager(SyncObject
                , ReaderWriterLockTypeEnum.UpgradableReader))
            {
                _smtpClientList.Add(new Triplet<IPAddress, Int32, SMTPOutboundTransactionClientEx>(
                    client.IPAddress, client.Port, client));

                client.OnClose += new SMTPClientEx.OnSMTPClientClose(client_OnClose);
            }
        }

        /// <summary>
        /// Matches by reference rather than by address and port, so only the closing client's entry
        /// is removed. If that client is not in the list, the list is left unchanged.
        /// </summary>
        private void client_OnClose(SMTPClientEx sender)
        {
            using (ReaderWriterLockManager manager = new ReaderWriterLockManager(SyncObject
                , ReaderWriterLockTypeEnum.UpgradableReader))
            {
                for (Int32 index = 0, listLength = _smtpClientList.Count; index != listLength; index++)
                {
                    Triplet<IPAddress, Int32, SMTPOutboundTransactionClientEx> triplet = _smtpClientList[index];
                    if (object.ReferenceEquals(triplet.Third, sender))
                    {
                        _smtpClientList.RemoveAt(index);
                        break;
                    }
                }
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Members

        /// <summary>
        /// The disposing flag is not read, so Dispose and the finalizer both dispose every pooled
        /// client. The null check makes any later call do nothing, because the first call sets the
        /// list to null.
        /// </summary>
        private void Dispose(Boolean disposing)
        {
            using (ReaderWriterLockManager manager = new ReaderWriterLockManager(SyncObject
                , ReaderWriterLockTypeEnum.UpgradableReader))
            {
                if (_smtpClientList != null)
                {
                    foreach (Triplet<IPAddress, Int32, SMTPOutboundTransactionClientEx> triplet in _smtpClientList)
                    {
                        triplet.Third.Dispose();
                    }

                    _smtpClientList.Clear();
                    _smtpClientList = null;
                }
            }
        }
    }
}
