using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;

using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Datatypes.Collections;
using PellaLor.Common.IO;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Net.Mail.Mime;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Policy;
using PellaLor.SMTP.Data;
using PolicyActionApplyActionResultEnum = PellaLor.Common.Policy.PolicyAction.PolicyActionApplyActionResultEnum;

namespace PellaLor.SMTP.Datatypes
{
    internal sealed class OutboundTransactionData : TransactionData, IOutboundTransactionData, IMailTransaction
    {
        #region class TransactionReferenceCounter

        /// <summary>
        /// Links the transaction's lifetime to a ReferenceCounter: the counter's DisposeReference
        /// override calls DisposeReference on the owning transaction.
        /// </summary>
        private sealed class TransactionReferenceCounter : ReferenceCounter
        {
            private readonly OutboundTransactionData _transaction;

            public TransactionReferenceCounter(OutboundTransactionData transaction)
            {
                _transaction = transaction;
            }

            protected override void DisposeReference(bool disposing)
            {
                _transaction.DisposeReference();
            }
        }

        #endregion // Class TransactionReferenceCounter

        #region Constants

        /// <summary>
        /// Written as the first line of every saved record, and LoadTransactionFromStore branches
        /// on it. A change to the record layout therefore needs a new version number and a new load
        /// branch.
        /// </summary>
        private const int SCHEMA_VERSION = 3;
        private const bool OBFUSCATE = true;

        #endregion // Constants
        
        #region Field Members

        private IMailFilterResult _filterResult;
        private OutboundTransactionData.TransactionReferenceCounter _referenceCounter;

        private PolicyActionApplyActionResultEnum _policyActionResult = PolicyActionApplyActionResultEnum.NoResult;

        /// <summary>
        /// Starts with capacity 1; Dispose(bool) disposes its items along with the transaction.
        /// </summary>
        private ReferenceCountedObjectList<MailHeaderItem> _filterResultMailHeaders = new ReferenceCountedObjectList<MailHeaderItem>(1);
        private List<string> _mailTo = new List<string>( );

        private IPluginMail _mail;

        private long _inboundTransactionID;
        private long _outboundTransactionID = long.MinValue;

        /// <summary>
        /// Default routing for a new transaction; a loaded record overwrites it.
        /// </summary>
        private RoutingSettingEnum _routingSettings = RoutingSettingEnum.UseExistingRoutings | RoutingSettingEnum.DnsAutoDiscovery | RoutingSettingEnum.RetryOnFailure;
        /// <summary>
        /// Static and set once in the static constructor, so it stays fixed for the life of the
        /// process.
        /// </summary>
        private static readonly bool _obfuscate;

        private OutboundTransactionTypeEnum _transactionType;
        private DateTime _utcCreateTime;

        #endregion // Field Members

        /// <summary>
        /// Based only on InboundTransactionID, so several outbound transactions created from one
        /// inbound transaction share a hash code.
        /// </summary>
        public override int GetHashCode()
        {
            return InboundTransactionID.GetHashCode();
        }

        #region Class Constructors

        static OutboundTransactionData()
        {
            // Stays true unless the configuration file exists and its Outbound section says
            // otherwise.
            _obfuscate = true;

            //
            // Get obfuscation enabled setting
            //
            String configFile = Path.Combine(Configuration.ConfigurationPath, Configuration.AppSettings["ConfigurationFile"]);
            if (FileHelper.FileExists(configFile))
            {
                // Open configuration file
                using (ConfigurationFileManager cfm = new ConfigurationFileManager(configFile))
                {
                    // Uses only the first SMTPServer section and the first Outbound section inside
                    // it.
                    ConfigurationFileManager.ConfigurationFileSection outbound = cfm.GetSection("SMTPServer")[0].GetSection("Outbound")[0];
                    _obfuscate = outbound.GetBoolean("Obfuscate", true);
                }
            }
        }
        #endregion // Class Constructors

        //
        // Class Constructors
        //

        internal OutboundTransactionData()
        {
            // Every instance gets the current UTC time and a newly taken outbound ID, even one
            // about to be filled from disk. A load then overwrites the ID, but overwrites the time
            // only for version 3 records.
            _utcCreateTime = DateTime.UtcNow;
            _referenceCounter = new TransactionReferenceCounter(this);
            _outboundTransactionID = TransactionDataProvider.GetNextOutboundTransactionID();
        }

        private OutboundTransactionData(IPluginMail mail, string mailFrom) : this()
        {
            // Keeps the result of Clone rather than the caller's object, so this transaction's
            // Dispose and SetMail dispose their own copy and leave the caller's mail alone.
            _mail = mail.Clone() as IPluginMail;
            _mailFrom = mailFrom;
        }

        public OutboundTransactionData(IPluginMail mail, string mailFrom, List<string> mailTo) : this(mail, mailFrom)
        {
            // Copies the entries, so later changes to the caller's list don't reach this
            // transaction.
            _mailTo.AddRange(mailTo);
        }

        public OutboundTransactionData(IPluginMail mail, string mailFrom, List<string> mailTo, long inboundTransactionID) : this(mail, mailFrom, mailTo)
        {
            _inboundTransactionID = inboundTransactionID;
        }

        ~OutboundTransactionData()
        {
            Dispose(false);
        }

        #region Properties

        public PolicyActionApplyActionResultEnum PolicyActionResult
        {
            get { return _policyActionResult; }
            set { _policyActionResult = value; }
        }

        public DateTime UtcCreateTime
        {
            get { return _utcCreateTime; }
        }

        public OutboundTransactionTypeEnum TransactionType
        {
            get { return _transactionType; }
            set { _transactionType = value; }
        }


        public long ReferenceCount
        {
            get { return _referenceCounter.ReferenceCount; }
        }

        public List<string> MailTo
        {
            get { return _mailTo; }
        }

        public override long InboundTransactionID
        {
            get { return _inboundTransactionID; }
        }

        public long OutboundTransactionID
        {
            get { return _outboundTransactionID; }
        }

        public IMailFilterResult FilterResult
        {
            get { return _filterResult; }
            set { _filterResult = value; }
        }

        public ReferenceCountedObjectList<MailHeaderItem> FilterResultMailHeaders
        {
            get { return _filterResultMailHeaders; }
        }

        public IPluginMail Mail
        {
            get { return _mail; }
        }

        public RoutingSettingEnum RoutingSetting
        {
            get { return _routingSettings; }
            set { _routingSettings = value; }
        }

        #endregion

        //
        // Class Methods
        //

        public void SetMail(IPluginMail mail)
        {
            // The current mail is disposed before the new one is stored. The new one is not
            // cloned, so this transaction takes over disposing it.
            if (_mail != null)
            {
                _mail.Dispose();
                _mail = null;
            }
            _mail = mail;
        }

        internal bool LoadTransactionFromStore(string path)
        {
            bool retVal = true;

            string data;
            // Returns false only when FileHelper can't load the file. Otherwise the text is read
            // line by line, in the order SaveTransactionToStore wrote it.
            if (FileHelper.FileLoad(path, out data, _obfuscate, Encoding.UTF8))
            {
                using (StringReader sr = new StringReader(data))
                {
                    // The first line is the schema version. An unknown version leaves every field
                    // unchanged and still returns true.
                    int schemaVersion = Convert.ToInt32(sr.ReadLine());
                    if (schemaVersion == 3)
                    {
                        _transactionGUID = new Guid(sr.ReadLine());
                        _inboundTransactionID = Convert.ToInt64(sr.ReadLine());
                        _outboundTransactionID = Convert.ToInt64(sr.ReadLine());
                        _mailFrom = sr.ReadLine();

                        _mailTo = new List<string>( );
                        // Empty entries are dropped, so an empty recipient line gives an empty
                        // list; "a@x;b@y" gives two recipients.
                        string[] mailTo = sr.ReadLine().Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string mailToItem in mailTo)
                        {
                            _mailTo.Add(mailToItem);
                        }
                        _routingSettings = (RoutingSettingEnum)Convert.ToByte(sr.ReadLine());

                        _transactionType = (OutboundTransactionTypeEnum)Convert.ToByte(sr.ReadLine());
                        // FromBinary restores both the ticks and the DateTimeKind that ToBinary
                        // wrote.
                        _utcCreateTime = DateTime.FromBinary(Convert.ToInt64(sr.ReadLine()));
                    }
                    else if (schemaVersion == 2)
                    {
                        // Version 2 has no creation time, so _utcCreateTime keeps the
                        // constructor's value.
                        _transactionGUID = new Guid(sr.ReadLine());
                        _inboundTransactionID = Convert.ToInt64(sr.ReadLine());
                        _outboundTransactionID = Convert.ToInt64(sr.ReadLine());
                        _mailFrom = sr.ReadLine();

                        _mailTo = new List<string>();
                        string[] mailTo = sr.ReadLine().Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string mailToItem in mailTo)
                        {
                            _mailTo.Add(mailToItem);
                        }
                        _routingSettings = (RoutingSettingEnum)Convert.ToByte(sr.ReadLine());

                        _transactionType = (OutboundTransactionTypeEnum)Convert.ToByte(sr.ReadLine());
                    }
                    else if (schemaVersion == 1)
                    {
                        // Version 1 also lacks the transaction type, which keeps its current
                        // value.
                        _transactionGUID = new Guid(sr.ReadLine());
                        _inboundTransactionID = Convert.ToInt64(sr.ReadLine());
                        _outboundTransactionID = Convert.ToInt64(sr.ReadLine());
                        _mailFrom = sr.ReadLine();

                        _mailTo = new List<string>( );
                        string[] mailTo = sr.ReadLine().Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string mailToItem in mailTo)
                        {
                            _mailTo.Add(mailToItem);
                        }
                        _routingSettings = (RoutingSettingEnum)Convert.ToByte(sr.ReadLine());
                    }
                }
            }
            else
            {
                retVal = false;
            }

            return retVal;
        }

        internal bool SaveTransactionToStore(string path)
        {
            using (StringWriter sw = new StringWriter(new StringBuilder(256)))
            {
                // The order of these writes must match the read order in LoadTransactionFromStore.
                sw.WriteLine(SCHEMA_VERSION);
                sw.WriteLine(_transactionGUID.ToString());
                sw.WriteLine(_inboundTransactionID);
                sw.WriteLine(_outboundTransactionID);
                sw.WriteLine(_mailFrom);
                int al = _mailTo.Count;
                if (al > 0)
                {
                    // Joins the recipients with ';' and ends the line. For ["a@x", "b@y"] it
                    // writes "a@x;b@y" and a newline, then k reaches 2 and the loop breaks.
                    for (int k = 0; ; )
                    {
                        if (k > 0)
                        {
                            sw.Write(';');
                        }
                        sw.Write(_mailTo[k]);
                        if (++k == al)
                        {
                            sw.Write(sw.NewLine);
                            break;
                        }
                    }
                }
                else
                {
                    // An empty recipient list still writes an empty line, so the following fields
                    // stay on the lines the loader expects.
                    sw.WriteLine();
                }
                // Both flags are stored as byte values, matching the Convert.ToByte reads on load.
                sw.WriteLine(Convert.ToString((byte)_routingSettings));
                sw.WriteLine(Convert.ToString((byte)_transactionType));
                // ToBinary keeps the DateTimeKind, so the UTC time reads back as UTC.
                sw.WriteLine(_utcCreateTime.ToBinary());

                return FileHelper.FileSave(path, sw.ToString(), _obfuscate, Encoding.UTF8);
            }
        }

        internal bool LoadMailFromStore(string path)
        {
            IASCIIStringBuffer mail = null;
            PluginMail mime = null;
            try
            {
                // The mail is built from the loaded buffer, and the sender from the already loaded
                // _mailFrom is added to it.
                if (FileHelper.FileLoad(path, out mail, _obfuscate) && mail != null)
                {
                    mime = new PluginMail(mail);
                    mime.AddSender(_mailFrom);
                    _mail = mime;
                    // Cleared once _mail owns the object, so the finally block disposes mime only
                    // if an exception was thrown before this point.
                    mime = null;
                    return true;
                }
            }
            finally
            {
                if (mime != null)
                {
                    mime.Dispose();
                    mime = null;
                }

                // The loaded buffer is disposed on every path, success included, once the
                // PluginMail has been built from it.
                if (mail != null)
                {
                    mail.Dispose();
                    mail = null;
                }
            }
            return false;
        }

        internal bool SaveMailToStore(string path)
        {
            // Returns false without writing anything when there is no mail.
            return _mail != null && FileHelper.FileSave(path, _mail, _obfuscate);
        }

        public long AddReference()
        {
            return _referenceCounter.AddReference();
        }

        public long ReleaseReference()
        {
            return _referenceCounter.ReleaseReference();
        }

        public override void Dispose( )
        {
            if (!IsDisposed)
            {
                // Does not dispose fields directly; disposal passes to the reference counter,
                // whose override calls back DisposeReference.
                _referenceCounter.Dispose();
            }
        }

        public void DisposeReference()
        {
            // The IsDisposed check stops a repeated call from running base Dispose again.
            if (!IsDisposed)
            {
                base.Dispose();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Each header item is disposed before the list is cleared and dropped, since the
            // transaction owns those items.
            if (_filterResultMailHeaders != null)
            {
                foreach (MailHeaderItem mailHeaderItem in _filterResultMailHeaders)
                {
                    mailHeaderItem.Dispose();
                }
                _filterResultMailHeaders.Clear();
                _filterResultMailHeaders = null;
            }

            if (_mail != null)
            {
                _mail.Dispose();
                _mail = null;
            }

            // After this, ReferenceCount, AddReference and ReleaseReference throw a
            // NullReferenceException.
            _referenceCounter = null;

            //
            // Call base
            //
            base.Dispose(disposing);
        }

		#region IMailTransaction Members

		/// <summary>
		/// LoadTransactionFromStore replaces _mailTo with a new list, so a list obtained here
		/// before a load won't show the loaded recipients.
		/// </summary>
		List<string> IMailTransaction.MailTo
		{
			get
			{
				// The live list, so later changes to
				// MailTo show through it.
				return _mailTo;
			}
		}

		#endregion
	}
}
