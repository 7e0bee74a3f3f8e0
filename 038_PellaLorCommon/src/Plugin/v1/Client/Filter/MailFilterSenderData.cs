using System;
using System.Net;

using PellaLor.Common.Net.Mail;

namespace PellaLor.Common.Plugin.v1.Client.Filter
{
    /// <summary>
    /// What the SMTP session tells about the sender before the mail itself: the peer's IP
    /// address, its HELO/EHLO name and the MAIL FROM address. Serializable, as it travels to the
    /// filters of other processes.
    /// </summary>
    [Serializable]
    public sealed class MailFilterSenderData : PellaLor.Common.IO.Serialization.ISimpleSerializableObject
    {
        private IPAddress _senderIPAddress = Serializable(IPAddress.None);
        private string _heloName = String.Empty;
        private MailStrategy.EmailAddressData _mailFrom = MailStrategy.EmailAddressData.Empty;

        /// <summary>
        /// Sender data not known yet: IPAddress.None and empty names.
        /// </summary>
        public MailFilterSenderData()
        {
        }

        public MailFilterSenderData(IPAddress senderIPAddress, string heloName, string mailFrom)
        {
            _senderIPAddress = Serializable(senderIPAddress ?? IPAddress.None);
            _heloName = heloName ?? String.Empty;
            _mailFrom = MailStrategy.SplitEmailAddress(MailStrategy.ConvertToEmailAddress(mailFrom));
        }

        /// <summary>
        /// The peer's address; IPAddress.None when unknown.
        /// </summary>
        public IPAddress SenderIPAddress
        {
            get { return _senderIPAddress; }
            set { _senderIPAddress = Serializable(value ?? IPAddress.None); }
        }

        public string HeloName
        {
            get { return _heloName; }
            set { _heloName = value ?? String.Empty; }
        }

        /// <summary>
        /// The reverse path of MAIL FROM; Empty for the null sender.
        /// </summary>
        public MailStrategy.EmailAddressData MailFrom
        {
            get { return _mailFrom; }
            set { _mailFrom = value ?? MailStrategy.EmailAddressData.Empty; }
        }

        /// <summary>
        /// The domain of MAIL FROM; null when it has none (e.g. the null sender "&lt;&gt;").
        /// </summary>
        public string DomainOfSender
        {
            get { return _mailFrom == MailStrategy.EmailAddressData.Empty ? null : _mailFrom.Domain; }
        }

        /// <summary>
        /// The address as a plain IPAddress of its bytes: Mono's IPAddress.None, Loopback, Any … are of a read-only
        /// subclass that is not serializable, and the sender data crosses the IPC to the engine.
        /// </summary>
        private static IPAddress Serializable(IPAddress address)
        {
            return address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 ? new IPAddress(address.GetAddressBytes(), address.ScopeId) : new IPAddress(address.GetAddressBytes());
        }

        /// <summary>
        /// Copies all values into the other instance.
        /// </summary>
        public void CopyTo(MailFilterSenderData other)
        {
            other._senderIPAddress = _senderIPAddress;
            other._heloName = _heloName;
            other._mailFrom = _mailFrom;
        }
    }
}
