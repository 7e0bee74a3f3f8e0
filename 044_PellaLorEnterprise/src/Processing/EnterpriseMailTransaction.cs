/*
 * Holds the state of one mail passing through enterprise processing: the mail itself, envelope
 * sender and recipients, sender IP, direction, transaction ID, sender data, signature, and filter
 * output. Instances are reference counted and poolable. A constructor or Initialize fills them,
 * ReleasedToPool empties them for reuse, and DisposeReference releases everything at end of life.
 * The transaction owns exactly one reference to its mail and one to its filter result. These are
 * released with Dispose whenever they are replaced, pooled or disposed.
 */
using System;
using System.Net;
using System.Collections.Generic;

using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Datatypes.Collections;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Core.Mail;
using PellaLor.Common.Net.Mail.Mime;

namespace PellaLor.Enterprise.Processing
{
    using Core = PellaLor.Common.Core;

    internal abstract class EnterpriseMailTransaction : ReferenceCounter, IEnterpriseMailTransaction, IPoolableObject
    {
        #region members

        private IPluginMail _mail;
        private IMailFilterResult _filterResult;
        /// <summary>
        /// Created once with capacity 1. It is cleared, not recreated, between pool uses.
        /// </summary>
        private ReferenceCountedObjectList<MailHeaderItem> _filterResultMailHeaders =
            new ReferenceCountedObjectList<MailHeaderItem>(1);
        private List<String> _mailTo;
        private String _mailFrom;
        private IPAddress _senderIPAddress;
        private MailDirectionEnum _mailDirection;
        private long _transactionID;
        private MailFilterSenderData _senderData;
        private byte[] _mailSignature;
        #endregion

        protected EnterpriseMailTransaction(Core.Mail.ICoreMail mail, Boolean performMailClone,
            byte[] mailSignature,
            String mailFrom, String mailTo,
            IPAddress senderIPAddress, MailDirectionEnum mailDirection, 
            long transactionID,
            MailFilterSenderData senderData)
        {
            // The single-recipient path needs an existing list to add to, because Initialize only
            // appends.
            _mailTo = new List<string>(1);

            Initialize(mail, performMailClone, mailSignature,
               mailFrom, mailTo, senderIPAddress, mailDirection, transactionID, senderData);
        }

        protected EnterpriseMailTransaction(Core.Mail.ICoreMail mail, Boolean performMailClone,
            byte[] mailSignature, String mailFrom,
            List<String> mailTo,
            IPAddress senderIPAddress, MailDirectionEnum mailDirection,
            long transactionID,
            MailFilterSenderData senderData)
        { 
            Initialize(mail, performMailClone, mailSignature,
                mailFrom, mailTo, senderIPAddress, mailDirection, transactionID, senderData);
        }

        protected void Initialize(Core.Mail.ICoreMail mail, Boolean performMailClone,
            byte[] mailSignature,
            String mailFrom, IPAddress senderIPAddress,
            MailDirectionEnum mailDirection,
            long transactionID,
            MailFilterSenderData senderData)
        {
            // A shared mail gets its own AddReference, so the later Dispose drops only this
            // transaction's reference. A clone arrives with a reference this transaction already
            // owns.
            if (!performMailClone)
            {
                _mail = mail;
                _mail.AddReference();
            }
            else
            {
                _mail = mail.Clone() as Core.Mail.ICoreMail;
            }

            _mailFrom = mailFrom;
            _senderIPAddress = senderIPAddress;
            _mailDirection = mailDirection;
            _transactionID = transactionID;
            _senderData = senderData;
            _mailSignature = mailSignature;
        }

        protected void Initialize(Core.Mail.ICoreMail mail, Boolean performMailClone,
            byte[] mailSignature,
            String mailFrom, String mailTo, IPAddress senderIPAddress,
            MailDirectionEnum mailDirection,
            long transactionID,
            MailFilterSenderData senderData)
        {
            Initialize(mail, performMailClone, mailSignature, mailFrom, senderIPAddress, mailDirection,
                     transactionID, senderData);
            // This appends rather than replaces, so it relies on ReleasedToPool having cleared the
            // list before a reused instance is reinitialized.
            _mailTo.Add(mailTo);
        }

        protected void Initialize(Core.Mail.ICoreMail mail,
            Boolean performMailClone, byte[] mailSignature,
            String mailFrom, List<String> mailTo, IPAddress senderIPAddress,
            MailDirectionEnum mailDirection,
            long transactionID,
            MailFilterSenderData senderData)
        {
            Initialize(mail, performMailClone, mailSignature, 
                mailFrom, senderIPAddress, mailDirection, transactionID, senderData);
            // The caller's list object is adopted, not copied. Clearing it in ReleasedToPool also
            // empties the caller's list.
            _mailTo = mailTo;
        }

        #region ReferenceCounter Interface

        /// <summary>
        /// Releases the mail and filter result references and clears the recipient and header lists
        /// while keeping the list objects. Sender address, direction and transaction ID stay as
        /// they are until the next Initialize overwrites them.
        /// </summary>
        public virtual void ReleasedToPool()
        {
            if (_mail != null)
            {
                _mail.Dispose();
                _mail = null;
            }
            
            _mailTo.Clear();

            _senderIPAddress = null;

            _senderData = null;

            if (_filterResult != null)
            {
                _filterResult.Dispose();
                _filterResult = null;
            }

            _filterResultMailHeaders.Clear();
            _mailSignature = null;
        }

        #endregion

        public MailFilterSenderData SenderData
        {
            get { return _senderData; }
        }

        public long TransactionID
        {
            get { return _transactionID; }
        }

        public IMailFilterResult FilterResult
        {
            get { return _filterResult; }
            // The new result is referenced before the old one's reference is released; setting the
            // same object again adds a reference before dropping one.
            set 
            {
                if (value != null)
                {
                    value.AddReference();
                }

                if (_filterResult != null)
                {
                    _filterResult.Dispose();
                }

                _filterResult = value; 
            }
        }

        public IPAddress SenderIPAddress
        {
            get { return _senderIPAddress; }
        }

        public MailDirectionEnum MailDirection
        {
            get { return _mailDirection; }
        }

        public String MailFrom
        {
            get { return _mailFrom; }
        }

        public List<string> MailTo
        {
            get { return _mailTo; }
        }

        public IPluginMail Mail
        {
            get { return _mail; }
        }

        public ReferenceCountedObjectList<MailHeaderItem> FilterResultMailHeaders
        {
            get { return _filterResultMailHeaders; }
        }

        public Boolean MailHasBeenExplitlySet
        {
            // True only when this transaction holds the sole reference. For example, sharing a
            // mail whose count was 1 raises it to 2 and gives false. A clone, or a mail with count
            // 1 given to SetMail, gives true.
            get { return _mail != null && _mail.ReferenceCount == 1; }
        }

        public byte[] MailSignature
        {
            get { return _mailSignature; }
        }

        /// <summary>
        /// The incoming mail gets no AddReference, so the transaction takes over the caller's
        /// reference. The caller must not dispose it afterwards.
        /// </summary>
        public void SetMail(IPluginMail mail)
        {
            if (_mail != null)
            {
                _mail.Dispose();
            }

            _mail = mail;
        }

        /// <summary>
        /// Unlike ReleasedToPool, this also disposes the header list and sets it to null, so
        /// FilterResultMailHeaders returns null afterwards. Fields are nulled as they are released,
        /// so a second call releases nothing twice.
        /// </summary>
        protected override void DisposeReference(bool disposing)
        {
            if (_mail != null)
            {
                _mail.Dispose();
                _mail = null;
            }

            if (_filterResult != null)
            {
                _filterResult.Dispose();
                _filterResult = null;
            }

            if (_filterResultMailHeaders != null)
            {
                _filterResultMailHeaders.Dispose();
                _filterResultMailHeaders = null;
            }
        }
    }
}
