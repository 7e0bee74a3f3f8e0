using System.Net;
using PellaLor.Common;
using PellaLor.Common.Core.Mail;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Enterprise.Processing;
using PellaLor.Exchange.Net.Mail;
using PellaLor.Exchange.Plugin.v1.Server;
using PellaLor.Exchange.Platform.Exchange.Server.Operations;

namespace PellaLor.Exchange.Processing
{
    /// <summary>
    /// A ExchangeMailTransaction object.
    /// 
    /// @version v1.0
    /// @since 01/12/2010
    /// @since 01/12/2010 - Created
    /// </summary>
    internal sealed class ExchangeMailTransaction : EnterpriseMailTransaction
    {
        /// <summary>
        /// Set only when the transaction wraps a mail that already exists in a mailbox. Null for
        /// mail taken from the transport path.
        /// </summary>
        private IMailboxMail _mailboxMail;
        /// <summary>
        /// NotSet means the read state is left as it is. Only True or False ask for a change.
        /// </summary>
        private TriState _mailReadFlag = TriState.NotSet;
        /// <summary>
        /// Null or empty leaves the mail in its current folder.
        /// </summary>
        private string _moveMailToPath;
        /// <summary>
        /// Starts at int.MinValue, which is only a placeholder. JunkEmailMoveStampDefined, not this
        /// value, tells whether a stamp was set.
        /// </summary>
        private int _junkEmailMoveStamp = int.MinValue;
        private bool _junkEmailMoveStampDefined;

        /// <summary>
        /// Transport-path constructor. No mailbox item is attached, so IsMailExistingExchangeItem
        /// is false.
        /// </summary>
        internal ExchangeMailTransaction(ExchMail mail, bool performMailClone, byte[] mailSignature, string mailFrom, string mailTo, IPAddress senderIPAddress, MailDirectionEnum mailDirection, long transactionID, MailFilterSenderData senderData)
            : base(mail, performMailClone, mailSignature, mailFrom, mailTo, senderIPAddress, mailDirection, transactionID, senderData)
        {
        }

        /// <summary>
        /// Mailbox-item constructor. The mail is never cloned here, because false is passed for
        /// performMailClone.
        /// </summary>
        internal ExchangeMailTransaction(IMailboxMail mailboxMail, ExchMail mail, byte[] mailSignature, string mailFrom, string mailTo, IPAddress senderIPAddress, MailDirectionEnum mailDirection, long transactionID, MailFilterSenderData senderData)
            : this(mail, false, mailSignature, mailFrom, mailTo, senderIPAddress, mailDirection, transactionID, senderData)
        {
            _mailboxMail = mailboxMail;
        }

        internal void Initialize(ExchMail mail, bool performMailClone, byte[] mailSignature, string mailFrom, string mailTo, IPAddress senderIPAddress, MailDirectionEnum mailDirection, long transactionID, MailFilterSenderData senderData)
        {
            base.Initialize(mail, performMailClone, mailSignature, mailFrom, mailTo, senderIPAddress, mailDirection, transactionID, senderData);
        }

        /// <summary>
        /// Pooled counterpart of the mailbox-item constructor. The base state is reset first and
        /// the mailbox item is attached after, so the item is not lost in the reset.
        /// </summary>
        internal void Initialize(IMailboxMail mailboxMail, ExchMail mail, byte[] mailSignature, string mailFrom, string mailTo, IPAddress senderIPAddress, MailDirectionEnum mailDirection, long transactionID, MailFilterSenderData senderData)
        {
            Initialize(mail, false, mailSignature, mailFrom, mailTo, senderIPAddress, mailDirection, transactionID, senderData);
            _mailboxMail = mailboxMail;
        }

        /// <summary>
        /// The mailbox reference is dropped so a pooled transaction never carries a stale item into
        /// its next use. Read flag, move path and stamp are reset as well.
        /// </summary>
        public override void ReleasedToPool()
        {
            base.ReleasedToPool();
            _mailboxMail = null;
            _mailReadFlag = TriState.NotSet;
            _moveMailToPath = null;
            _junkEmailMoveStamp = int.MinValue;
            _junkEmailMoveStampDefined = false;
        }

        /// <summary>
        /// True only when built or initialized with a mailbox item.
        /// </summary>
        internal bool IsMailExistingExchangeItem
        {
            get
            {
                return (_mailboxMail != null);
            }
        }

        internal IMailboxMail MailboxMail
        {
            get
            {
                return _mailboxMail;
            }
        }

        internal TriState MarkAsRead
        {
            get
            {
                return _mailReadFlag;
            }
            set
            {
                _mailReadFlag = value;
            }
        }

        internal string MoveMailToPath
        {
            get
            {
                return _moveMailToPath;
            }
            set
            {
                _moveMailToPath = value;
            }
        }

        internal int JunkEmailMoveStamp
        {
            get
            {
                return _junkEmailMoveStamp;
            }
            set
            {
                _junkEmailMoveStamp = value;
            }
        }

        /// <summary>
        /// Must be set together with JunkEmailMoveStamp, because the stamp's default value cannot
        /// be told apart from a real one.
        /// </summary>
        internal bool JunkEmailMoveStampDefined
        {
            get
            {
                return _junkEmailMoveStampDefined;
            }
            set
            {
                _junkEmailMoveStampDefined = value;
            }
        }
    }
}
