#region Imports

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Serialization;

using PellaLor.Common.Datatypes;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Net.Mail.Mime;

#endregion

namespace PellaLor.Common.Plugin.v1
{
    /// <summary>
    /// The mail that the host hands to plug-ins: a Mail with the direction, the sender's IP
    /// address and a data bag. A copy (IMail constructor, Clone) takes over direction and
    /// sender address; the data bag starts empty.
    /// </summary>
    [Serializable]
    public class PluginMail : Mail, IPluginMail
    {
        private Dictionary<Object, Object> _data;
        protected MailDirectionEnum _mailDirection;
        /// <summary>
        /// The envelope senders (SMTP MAIL FROM) that the receiving side adds; without them the senders are those of
        /// the From headers.
        /// </summary>
        protected List<String> _senderEmailAddressCollection = new List<String>();
        private IPAddress _senderIPAddress;

        protected PluginMail()
        {
        }

        public PluginMail(Entity rootEntity)
            : base(rootEntity)
        {
        }

        public PluginMail(byte[] eml)
            : base(eml)
        {
        }

        public PluginMail(Stream emlStream)
            : base(emlStream)
        {
        }

        public PluginMail(IASCIIStringBuffer eml)
            : base(eml)
        {
        }

        public PluginMail(IMail mail)
            : base(mail)
        {
            PluginMail source = mail as PluginMail;
            if (source != null)
            {
                _mailDirection = source._mailDirection;
                _senderIPAddress = source._senderIPAddress;
                _senderEmailAddressCollection.AddRange(source._senderEmailAddressCollection);
            }
        }

        protected PluginMail(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #region IPluginMail Members

        /// <summary>
        /// The addresses of every From header, in header order.
        /// </summary>
        public List<String> SenderEmailAddressCollection
        {
            get
            {
                if (_senderEmailAddressCollection.Count != 0)
                {
                    return new List<String>(_senderEmailAddressCollection);
                }
                List<String> result = new List<String>();
                AllHeaders.FindHeader(MailHeaderTypeEnum.FROM, (header) =>
                {
                    foreach (MailStrategy.MailboxData mailbox in MailStrategy.ExtractMailboxListFromHeader(header.Value))
                    {
                        result.Add(mailbox.EmailAddress);
                    }
                    return false;
                });
                return result;
            }
        }

        public void AddSender(String senderEmailAddress)
        {
            _senderEmailAddressCollection.Add(senderEmailAddress);
        }

        /// <summary>
        /// Adds the addresses of a stored mail's senders (the Exchange edition's rescan); none when null.
        /// </summary>
        public void AddSender(String[] senderEmailAddresses)
        {
            if (senderEmailAddresses != null)
                _senderEmailAddressCollection.AddRange(senderEmailAddresses);
        }

        public void AddSender(int index, String senderEmailAddress)
        {
            _senderEmailAddressCollection.Insert(index, senderEmailAddress);
        }

        public Dictionary<Object, Object> Data
        {
            get
            {
                if (_data == null)
                {
                    _data = new Dictionary<Object, Object>();
                }
                return _data;
            }
        }

        /// <exception cref="IllegalMailStateException">The direction has not been set yet.</exception>
        public MailDirectionEnum MailDirection
        {
            get
            {
                if (_mailDirection == 0)
                {
                    throw new IllegalMailStateException("The mail direction has not been set.");
                }
                return _mailDirection;
            }
            set { _mailDirection = value; }
        }

        public IPAddress SenderIPAddress
        {
            get { return _senderIPAddress; }
            set { _senderIPAddress = value; }
        }

        #endregion

        public override IMail Clone()
        {
            PluginMail clone = new PluginMail();
            CloneInternal(clone);
            return clone;
        }

        protected override void CloneInternal(IMail clone)
        {
            base.CloneInternal(clone);

            PluginMail pluginMail = (PluginMail)clone;
            pluginMail._mailDirection = _mailDirection;
            pluginMail._senderIPAddress = _senderIPAddress;
            pluginMail._senderEmailAddressCollection.AddRange(_senderEmailAddressCollection);
        }
    }
}
