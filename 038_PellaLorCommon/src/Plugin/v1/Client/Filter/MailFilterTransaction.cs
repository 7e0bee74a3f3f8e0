using System;
using System.Collections.ObjectModel;
using System.Net;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Plugin.v1.UserDirectory;

namespace PellaLor.Common.Plugin.v1.Client.Filter
{
    /// <summary>
    /// What a mail filter is given to judge one mail for one user: the mail with its envelope
    /// (sender, recipients, sender's IP address, direction), the verdict and score so far, the
    /// user's settings of the filter and the order in which the filter reads its settings, and the
    /// result the filter fills in. The engine keeps used transactions in a pool and initializes
    /// them again for the next mail.
    /// </summary>
    public sealed class MailFilterTransaction : ReferenceCounter, IMailFilterTransaction
    {
        private MailFilterCacheFilterResultEnum _cacheFilterResult;
        private MailFilterResponseEnum _transactionState;
        private uint _transactionSpamScore;
        private IMailFilterResult _filterResult;
        private IPluginMail _mail;
        private ReadOnlyCollection<string> _mailTo;
        private string _mailFrom;
        private IPluginUser _user;
        private IPAddress _senderIPAddress;
        private MailDirectionEnum _mailDirection;
        private long _transactionID;
        private IMailFilterUserSettings _mailFilterUserSettings;
        private MailFilterSettingsTypeEnum[] _mailFilterSettingsOrder;
        private MailFilterSenderData _senderData;

        public MailFilterTransaction(IPluginUser user, IPluginMail mail, MailFilterResponseEnum transactionState, uint transactionSpamScore, IMailFilterResult filterResult, string mailFrom, ReadOnlyCollection<string> mailTo, IPAddress senderIPAddress, MailDirectionEnum mailDirection, long transactionID, IMailFilterUserSettings mailFilterUserSettings, MailFilterSettingsTypeEnum[] mailFilterSettingsOrder, MailFilterSenderData senderData)
        {
            Initialize(user, mail, transactionState, transactionSpamScore, filterResult, mailFrom, mailTo, senderIPAddress, mailDirection, transactionID, mailFilterUserSettings, mailFilterSettingsOrder, senderData);
        }

        /// <summary>
        /// Sets the transaction up for a mail; a pooled transaction is initialized again this way.
        /// The caching of the result is allowed unless the filter says otherwise.
        /// </summary>
        public void Initialize(IPluginUser user, IPluginMail mail, MailFilterResponseEnum transactionState, uint transactionSpamScore, IMailFilterResult filterResult, string mailFrom, ReadOnlyCollection<string> mailTo, IPAddress senderIPAddress, MailDirectionEnum mailDirection, long transactionID, IMailFilterUserSettings mailFilterUserSettings, MailFilterSettingsTypeEnum[] mailFilterSettingsOrder, MailFilterSenderData senderData)
        {
            _cacheFilterResult = MailFilterCacheFilterResultEnum.Allow;
            _user = user;
            _mail = mail;
            _transactionState = transactionState;
            _transactionSpamScore = transactionSpamScore;
            _filterResult = filterResult;
            _mailFrom = mailFrom;
            _mailTo = mailTo;
            _senderIPAddress = senderIPAddress;
            _mailDirection = mailDirection;
            _transactionID = transactionID;
            _mailFilterUserSettings = mailFilterUserSettings;
            _mailFilterSettingsOrder = mailFilterSettingsOrder;
            _senderData = senderData;
        }

        public MailFilterCacheFilterResultEnum CacheFilterResult
        {
            get { return _cacheFilterResult; }
            set { _cacheFilterResult = value; }
        }

        public MailFilterResponseEnum TransactionState
        {
            get { return _transactionState; }
        }

        public uint TransactionSpamScore
        {
            get { return _transactionSpamScore; }
        }

        public IMailFilterResult FilterResult
        {
            get { return _filterResult; }
        }

        public IPluginMail Mail
        {
            get { return _mail; }
        }

        public ReadOnlyCollection<string> MailTo
        {
            get { return _mailTo; }
        }

        public string MailFrom
        {
            get { return _mailFrom; }
        }

        public IPluginUser User
        {
            get { return _user; }
        }

        public IPAddress SenderIPAddress
        {
            get { return _senderIPAddress; }
        }

        public MailDirectionEnum MailDirection
        {
            get { return _mailDirection; }
        }

        public long TransactionID
        {
            get { return _transactionID; }
        }

        public IMailFilterUserSettings MailFilterUserSettings
        {
            get { return _mailFilterUserSettings; }
        }

        public MailFilterSettingsTypeEnum[] MailFilterSettingsOrder
        {
            get { return _mailFilterSettingsOrder; }
        }

        public MailFilterSenderData SenderData
        {
            get { return _senderData; }
        }

        /// <summary>
        /// Drops what the transaction held for its last mail; the mail and the result belong to
        /// the engine's mail transaction, which disposes them.
        /// </summary>
        public void ReleasedToPool()
        {
            _user = null;
            _mail = null;
            _filterResult = null;
            _mailTo = null;
            _mailFrom = null;
            _senderIPAddress = null;
            _mailFilterUserSettings = null;
            _senderData = null;
        }

        protected override void DisposeReference(bool disposing)
        {
            ReleasedToPool();
        }
    }
}
