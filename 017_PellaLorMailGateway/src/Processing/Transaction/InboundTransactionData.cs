using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Data;
using PellaLor.Common.IO;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Threading;
using PellaLor.MailGateway.Algorithms.ExtendedSMTPFiltering;
using PellaLor.MailGateway.Net.Mail;

namespace PellaLor.MailGateway.Processing.Transaction
{
    /// <summary>
    /// Inbound SMTP transaction data.
    /// </summary>
    internal sealed class InboundTransactionData : TransactionData
    {
        #region Private Constants
        /// <summary>
        /// Schema version for the storage of inbound transactions.
        /// </summary>
        private const byte SCHEMA_VERSION = 5;

        /// <summary>
        /// Default value for obfuscating inbound transactions.
        /// </summary>
        private const bool OBFUSCATE = true;
        #endregion
    
            #region TransactionFileExtension
        /// <summary>
        /// File extension used for storing inbound transactions.
        /// </summary>
        internal const string TransactionFileExtension = ".qui";
        #endregion

        #region Internal Constructors
        /// <summary>
        /// Default constructor.
        /// </summary>
        internal InboundTransactionData()
        {
            // Each new instance draws the next counter value, so even an instance later filled
            // from disk consumes one ID first.
            _inboundTransactionID = TransactionDataProvider.GetNextInboundTransactionID();
        }

        /// <summary>
        /// Getting an instance of TransactionData class providing client information.
        /// </summary>
        public InboundTransactionData(IPEndPoint clientIPEndPoint)
            : this()
        {
            _clientIPEndPoint = clientIPEndPoint;
            // The sender data gets the client address at once so that filters can use it before
            // any mail content exists.
            _senderData.SenderIPAddress = _clientIPEndPoint.Address;
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~InboundTransactionData()
        {
            // This calls the public Dispose, not Dispose(false), so the disposing path runs from
            // the finalizer as well.
            Dispose();
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets an object providing methods for sending reports.
        /// </summary>
        public MailGatewayReportEmailData ReportEmailData
        {
            get
            {
                if (_reportEmailData == null)
                {
                    _reportEmailData = new MailGatewayReportEmailData(this);
                }
                return _reportEmailData;
            }
        }

        /// <summary>
        /// Gets sender info to be used by IMailsFilter.
        /// </summary>
        public MailFilterSenderData SenderData
        {
            get { return _senderData; }
        }

        #region From TransactionData
        public override long InboundTransactionID
        {
            get { return _inboundTransactionID; }
        }
        #endregion
        #endregion

        #region Internal Properties
        /// <summary>
        /// Gets whether EHLO has been received from the remote client.
        /// </summary>
        public bool EhloReceived
        {
            get { return _ehloReceived; }
            set { _ehloReceived = value; }
        }

        /// <summary>
        /// Gets the IMail representation of the mail in this transaction.
        /// </summary>
        public IInboundMail Mail
        {
            get
            {
                if (_mail == null)
                {
                    // Parsed lazily from the raw content on first access and cached; if no content
                    // has been set, creation may return null and is retried on the next access.
                    _mail = InboundMail.Create(_rfc822, MailDirectionEnum.Inbound);
                    if (_mail != null)
                    {
                        // Reads ClientIPEndPoint, so that endpoint must be set before Mail is
                        // first used.
                        _mail.SenderIPAddress = ClientIPEndPoint.Address;
                    }
                }
                return _mail;
            }
        }

        /// <summary>
        /// Aggregated client information.
        /// </summary>
        public IPEndPoint ClientIPEndPoint
        {
            get { return _clientIPEndPoint; }
            set { _clientIPEndPoint = value; }
        }

        /// <summary>
        /// Optional client name.
        /// </summary>
        public string ClientName
        {
            get { return _clientName; }
            set { _clientName = value; }
        }

        /// <summary>
        /// Local time when the transaction was received.
        /// </summary>
        public DateTime ReceiveTime
        {
            get { return _receiveTime; }
        }

        /// <summary>
        /// List of receipients for the transported mail.
        /// </summary>
        public List<string> Recipients
        {
            get { return _receipients; }
        }
        #endregion

        #region Private Static Methods
        #region ValidateEmailAddress
        /// <summary>
        /// Takes an email address complete with plain text name and email address embedded in <> and validates it.
        /// </summary>
        /// <param name="emailAddr">to be validated</param>
        /// <param name="validatedEmailAddr">will hold the validated result</param>
        /// <returns>if email address is validated</returns>
        private static bool ValidateEmailAddress(string emailAddr, out string validatedEmailAddr)
        {
            validatedEmailAddr = MailStrategy.ConvertToSMTPAddress(emailAddr);
            return (validatedEmailAddr != null);
        }
        #endregion
        #endregion

        #region Internal Methods
        /// <summary>
        /// Adding MailFrom to envelope. Only hold one MailFrom at a time.
        /// </summary>
        /// <param name="emailAddr">Mailbox to hold as MailFrom</param>
        /// <returns>True if emailAddr is added succesfully, otherwise false</returns>
        public bool AddMailFrom(string emailAddr)
        {
            // The out parameter writes the converted address, or null when conversion fails,
            // straight into _mailFrom, so a rejected address also replaces the previous sender.
            return ValidateEmailAddress(emailAddr, out _mailFrom);
        }

        /// <summary>
        /// Adding receipients to envelope. Multiple receivers can be handled
        /// and duplicates removed.
        /// </summary>
        /// <param name="emailAddr">Mailbox to hold as receiver</param>
        public void AddReceipient(string emailAddr)
        {
            // The duplicate check is an exact, case-sensitive string comparison; addresses
            // differing only in case are both kept.
            if (!_receipients.Contains(emailAddr))
            {
                _receipients.Add(emailAddr);
            }
        }

        /// <summary>
        /// Storing mail content in transaction.
        /// </summary>
        /// <param name="content">Content of the mail</param>
        public void SetContent(IASCIIStringBuffer content)
        {
            _rfc822 = content;
            // Takes a reference on the buffer because DisposeData later disposes it; the caller
            // keeps its own reference.
            _rfc822.AddReference();
        }

        /// <summary>
        /// Getting mail content from transaction.
        /// </summary>
        /// <returns>Content of the mail</returns>
        public IASCIIStringBuffer GetContent()
        {
            return _rfc822;
        }

        #region LoadTransactionFromStore
        /// <summary>
        /// Loads the transaction from disk.
        /// </summary>
        /// <param name="path">path to the source file</param>
        /// <returns>true if the data can be processed otherwise false</returns>
        internal bool LoadTransactionFromStore(string path)
        {
            TransactionReader reader = null;
            try
            {
                reader = TransactionReader.Create(path, Obfuscate);
                if (reader != null)
                {
                    // Mail content is read before transaction info; this order must match
                    // SaveTransactionToStore.
                    LoadMailFromStore(reader);
                    LoadTransactionInfoFromStore(reader);
                    return true;
                }
                return false;
            }
            catch
            {
                // Any read or parse failure is reported as false, and fields may already be partly
                // overwritten.
                return false;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Dispose();
                    reader = null;
                }
            }
        }
        #endregion

        #region SaveTransactionToStore
        /// <summary>
        /// Save the transaction to disk.
        /// </summary>
        /// <param name="path">path to the target file</param>
        /// <returns>true on success otherwise false</returns>
        internal bool SaveTransactionToStore(string path)
        {
            TransactionWriter writer = null;
            try
            {
                writer = TransactionWriter.Create(path, Obfuscate);

                // Writes mail first and transaction info second, the order
                // LoadTransactionFromStore expects.
                SaveMailToStore(writer);
                SaveTransactionInfoToStore(writer);
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                if (writer != null)
                {
                    writer.Dispose();
                    writer = null;
                }
            }
        }
        #endregion

        #region LoadTransactionInfoFromStore
        private void LoadTransactionInfoFromStore(TransactionReader reader)
        {
            reader.PrepareTransactionInfoRead();
            byte schemaversion = reader.ReadByte();
            // A file with another schema version is silently skipped: fields keep their current
            // values and the caller still gets true.
            if (schemaversion != SCHEMA_VERSION)
            {
                return;
            }

            _transactionGUID = reader.ReadGuid();
            _inboundTransactionID = reader.ReadInt64();
            _mailFrom = reader.ReadString();
            _clientIPEndPoint = reader.ReadIPEndPoint();
            _clientName = reader.ReadString();
            // Stored with ToBinary, so the DateTimeKind of the local receive time survives the
            // round trip.
            _receiveTime = DateTime.FromBinary(reader.ReadInt64());

            _receipients = new List<string>();
            string semiColonSeparetedEmails = reader.ReadString();
            // Empty entries are dropped, so an empty string yields an empty recipient list.
            foreach (string receipient in semiColonSeparetedEmails.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                _receipients.Add(receipient);
            }

            _senderData.HeloName = reader.ReadString();
            _senderData.SenderIPAddress = reader.ReadIPAddress();
            string senderMailFrom = reader.ReadString();
            // An empty stored sender maps back to the Empty marker, mirroring how
            // SaveTransactionInfoToStore writes Empty as an empty string.
            _senderData.MailFrom = !string.IsNullOrEmpty(senderMailFrom) ? MailStrategy.SplitEmailAddress(senderMailFrom) : MailStrategy.EmailAddressData.Empty;
        }


        /// <summary>
        /// Loads all transaction information from the persistent store.
        /// INTERNAL TEST CODE. USE WITH CARE.
        /// </summary>
        /// <param name="path">path to the source file</param>
        /// <returns>true if the data can be processed otherwise false</returns>
        internal bool Legacy_LoadTransactionInfoFromStore(string path)
        {
            string content;
            if (FileHelper.FileLoad(path, out content, Obfuscate, StorageEncoding))
            {
                using (StringReader reader = new StringReader(content))
                {
                    int schemaVersion;
                    string line = reader.ReadLine();
                    // Version 1 files start with the GUID instead of a version number; that first
                    // line is reused below as the GUID.
                    if (!int.TryParse(line, out schemaVersion))
                    {
                        schemaVersion = 1;
                    }
                    switch (schemaVersion)
                    {
                        case 5:
                            {
                                _transactionGUID = new Guid(reader.ReadLine());
                                _inboundTransactionID = Convert.ToInt64(reader.ReadLine());
                                _mailFrom = reader.ReadLine();

                                string ipString = reader.ReadLine();
                                string portString = reader.ReadLine();
                                _clientIPEndPoint = new IPEndPoint(IPAddress.Parse(ipString), Convert.ToInt32(portString));
                                _clientName = reader.ReadLine();
                                _receiveTime = Conversion.FromFileTimeUtc(Convert.ToInt64(reader.ReadLine()));

                                _receipients = new List<string>();
                                string semiColonSeparetedEmails = reader.ReadLine();
                                foreach (string receipient in semiColonSeparetedEmails.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                                {
                                    _receipients.Add(receipient);
                                }

                                _senderData.HeloName = reader.ReadLine();
                                _senderData.SenderIPAddress = IPAddress.Parse(reader.ReadLine());
                                string senderMailFrom = reader.ReadLine();
                                _senderData.MailFrom = !string.IsNullOrEmpty(senderMailFrom) ? MailStrategy.SplitEmailAddress(senderMailFrom) : MailStrategy.EmailAddressData.Empty;
                            }
                            break;

                        case 4:
                            {
                                _transactionGUID = new Guid(reader.ReadLine());
                                _inboundTransactionID = Convert.ToInt64(reader.ReadLine());
                                _mailFrom = reader.ReadLine();

                                string ipString = reader.ReadLine();
                                string portString = reader.ReadLine();
                                _clientIPEndPoint = new IPEndPoint(IPAddress.Parse(ipString), Convert.ToInt32(portString));
                                _clientName = reader.ReadLine();
                                _receiveTime = Conversion.FromFileTimeUtc(Convert.ToInt64(reader.ReadLine()));

                                _receipients = new List<string>();
                                string semiColonSeparetedEmails = reader.ReadLine();
                                foreach (string receipient in semiColonSeparetedEmails.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                                {
                                    _receipients.Add(receipient);
                                }

                                // Versions 2 to 4 carry an extra byte-valued line here; it is
                                // parsed only to consume it, and a non-numeric value throws.
                                Convert.ToByte(reader.ReadLine());
                                _senderData.HeloName = reader.ReadLine();
                                _senderData.SenderIPAddress = IPAddress.Parse(reader.ReadLine());
                                string senderMailFrom = reader.ReadLine();
                                _senderData.MailFrom = !string.IsNullOrEmpty(senderMailFrom) ? MailStrategy.SplitEmailAddress(senderMailFrom) : MailStrategy.EmailAddressData.Empty;
                            }
                            break;

                        case 3:
                            {
                                _transactionGUID = new Guid(reader.ReadLine());
                                _inboundTransactionID = Convert.ToInt64(reader.ReadLine());
                                _mailFrom = reader.ReadLine();

                                string ipPortString = reader.ReadLine();
                                // Versions 1 to 3 store address and port on one line,
                                // "address:port"; without a colon the port is 0. The first colon
                                // is used, so an IPv6 address would split wrongly.
                                int colonIndex = ipPortString.IndexOf(':');
                                if (colonIndex != -1)
                                {
                                    int port = Convert.ToInt32(ipPortString.Substring(colonIndex + 1));
                                    ipPortString = ipPortString.Substring(0, colonIndex);
                                    _clientIPEndPoint = new IPEndPoint(IPAddress.Parse(ipPortString), port);
                                }
                                else
                                {
                                    _clientIPEndPoint = new IPEndPoint(IPAddress.Parse(ipPortString), 0);
                                }
                                _clientName = reader.ReadLine();
                                _receiveTime = Conversion.FromFileTimeUtc(Convert.ToInt64(reader.ReadLine()));

                                _receipients = new List<string>();
                                string semiColonSeparetedEmails = reader.ReadLine();
                                foreach (string receipient in semiColonSeparetedEmails.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                                {
                                    _receipients.Add(receipient);
                                }

                                Convert.ToByte(reader.ReadLine());
                                _senderData.HeloName = reader.ReadLine();
                                _senderData.SenderIPAddress = IPAddress.Parse(reader.ReadLine());
                                string senderMailFrom = reader.ReadLine();
                                _senderData.MailFrom = !string.IsNullOrEmpty(senderMailFrom) ? MailStrategy.SplitEmailAddress(senderMailFrom) : MailStrategy.EmailAddressData.Empty;
                            }
                            break;

                        case 2:
                            {
                                _transactionGUID = new Guid(reader.ReadLine());
                                _inboundTransactionID = Convert.ToInt64(reader.ReadLine());
                                _mailFrom = reader.ReadLine();

                                string ipPortString = reader.ReadLine();
                                int colonIndex = ipPortString.IndexOf(':');
                                if (colonIndex != -1)
                                {
                                    int port = Convert.ToInt32(ipPortString.Substring(colonIndex + 1));
                                    ipPortString = ipPortString.Substring(0, colonIndex);
                                    _clientIPEndPoint = new IPEndPoint(IPAddress.Parse(ipPortString), port);
                                }
                                else
                                {
                                    _clientIPEndPoint = new IPEndPoint(IPAddress.Parse(ipPortString), 0);
                                }
                                _clientName = reader.ReadLine();
                                _receiveTime = Conversion.FromFileTimeUtc(Convert.ToInt64(reader.ReadLine()));

                                _receipients = new List<string>();
                                string semiColonSeparetedEmails = reader.ReadLine();
                                foreach (string receipient in semiColonSeparetedEmails.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                                {
                                    _receipients.Add(receipient);
                                }

                                Convert.ToByte(reader.ReadLine());
                            }
                            break;

                        case 1:
                            {
                                _transactionGUID = new Guid(line);
                                _inboundTransactionID = Convert.ToInt64(reader.ReadLine());
                                _mailFrom = reader.ReadLine();

                                string ipPortString = reader.ReadLine();
                                int colonIndex = ipPortString.IndexOf(':');
                                if (colonIndex != -1)
                                {
                                    int port = Convert.ToInt32(ipPortString.Substring(colonIndex + 1));
                                    ipPortString = ipPortString.Substring(0, colonIndex);
                                    _clientIPEndPoint = new IPEndPoint(IPAddress.Parse(ipPortString), port);
                                }
                                else
                                {
                                    _clientIPEndPoint = new IPEndPoint(IPAddress.Parse(ipPortString), 0);
                                }
                                _clientName = reader.ReadLine();
                                _receiveTime = Conversion.FromFileTimeUtc(Convert.ToInt64(reader.ReadLine()));

                                _receipients = new List<string>();
                                string semiColonSeparetedEmails = reader.ReadLine();
                                foreach (string receipient in semiColonSeparetedEmails.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                                {
                                    _receipients.Add(receipient);
                                }
                            }
                            break;
                    }
                }
                // Returns true for any schema number, including unknown ones where nothing was
                // read.
                return true;
            }

            return false;
        }
        #endregion

        #region UpdateTransactionInfoToStore
        /// <summary>
        /// Saves updated transaction information to the persistent store.
        /// Everything not info related is disposed before saving.
        /// </summary>
        /// <param name="path">path to the target file</param>
        /// <returns>true on success otherwise false</returns>
        internal bool UpdateTransactionInfoToStore(string path)
        {
            TransactionWriter writer = null;
            try
            {
                // Update rewrites only the info part of an existing file, leaving the stored mail
                // in place.
                writer = TransactionWriter.Update(path, Obfuscate);
                SaveTransactionInfoToStore(writer);
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                if (writer != null)
                {
                    writer.Dispose();
                    writer = null;
                }
            }
        }
        #endregion

        #region SaveTransactionInfoToStore
        private void SaveTransactionInfoToStore(TransactionWriter writer)
        {
            // Field order here is the read order in LoadTransactionInfoFromStore; any change must
            // be made in both and should bump SCHEMA_VERSION.
            writer.Write(SCHEMA_VERSION);
            writer.Write(_transactionGUID);
            writer.Write(_inboundTransactionID);
            writer.Write(_mailFrom);

            writer.Write(_clientIPEndPoint);
            writer.Write(_clientName);
            writer.Write(_receiveTime.ToBinary());

            writer.Write(_receipients);
            writer.Write(_senderData.HeloName);
            writer.Write(_senderData.SenderIPAddress);
            writer.Write(_senderData.MailFrom == MailStrategy.EmailAddressData.Empty ? string.Empty : _senderData.MailFrom.EmailAddress);
        }


        /// <summary>
        /// Saves all transaction information to the persistent store.
        /// INTERNAL TEST CODE. USE WITH CARE.
        /// </summary>
        /// <param name="path">path to the target file</param>
        /// <returns>true when the file was written</returns>
        internal bool Legacy_SaveTransactionInfoToStore(string path)
        {
            StringBuilder builder = new StringBuilder(256);
            using (StringWriter file = new StringWriter(builder))
            {
                file.WriteLine(SCHEMA_VERSION);

                file.WriteLine(_transactionGUID.ToString());
                file.WriteLine(_inboundTransactionID);

                file.WriteLine(_mailFrom);

                file.WriteLine(_clientIPEndPoint.Address.ToString());
                file.WriteLine(_clientIPEndPoint.Port.ToString(CultureInfo.InvariantCulture));
                file.WriteLine(_clientName);
                file.WriteLine(Conversion.ToFileTimeUtc(_receiveTime));

                int size = _receipients.Count;
                // With no recipients no line is written at all, so the following lines shift up by
                // one and the legacy reader reads the HELO name as the recipient list.
                if (size != 0)
                {
                    int i = 0;
                    do
                    {
                        if (i != 0)
                        {
                            file.Write(';');
                        }
                        file.Write(_receipients[i]);
                        i = i + 1;
                    } while (i != size);
                    // Ends the recipient line, for example "a@x;b@y" followed by a newline.
                    file.Write(file.NewLine);
                }
                file.WriteLine(_senderData.HeloName);
                file.WriteLine(_senderData.SenderIPAddress.ToString());
                file.WriteLine(_senderData.MailFrom == MailStrategy.EmailAddressData.Empty ? "" : _senderData.MailFrom.EmailAddress);

                return FileHelper.FileSave(path, file.ToString(), Obfuscate, StorageEncoding);
            }
        }
        #endregion


        #region LoadMailFromStore
        /// <summary>
        /// Loads mail data from the persistent store.
        /// </summary>
        /// <param name="reader">reader for the stored transaction</param>
        private void LoadMailFromStore(TransactionReader reader)
        {
            reader.PrepareMailRead();
            _rfc822 = reader.ReadEml();
        }


        /// <summary>
        /// Loads mail data from the persistent store.
        /// INTERNAL TEST CODE. USE WITH CARE.
        /// </summary>
        /// <param name="path">path to the source file</param>
        /// <returns>true on success otherwise false</returns>
        internal bool Legacy_LoadMailFromStore(string path)
        {
            return FileHelper.FileLoad(path, out _rfc822, Obfuscate);
        }
        #endregion

        #region SaveMailToStore
        /// <summary>
        /// Saves mail data to the persistent store.
        /// </summary>
        /// <param name="writer">writer for the stored transaction</param>
        private void SaveMailToStore(TransactionWriter writer)
        {
            // Writes the parsed Mail object, not the raw buffer.
            writer.Write(Mail);
        }


        /// <summary>
        /// Saves mail data to the persistent store.
        /// INTERNAL TEST CODE. USE WITH CARE.
        /// </summary>
        /// <param name="path">path to the target file</param>
        /// <returns>true on success otherwise false</returns>
        internal bool Legacy_SaveMailToStore(string path)
        {
            return _mail != null && FileHelper.FileSave(path, _mail, Obfuscate);
        }
        #endregion
        #endregion

        #region Public Methods
        #region GetFilterResult
        /// <summary>
        /// Getting the existing filter result for a given mail transaction by the filter
        /// (common for all filters / accounts).
        /// </summary>
        public IMailFilterResult GetFilterResult(Guid filterGUID, Guid policyGUID)
        {
            using (ReaderWriterLockManager manager = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Read))
            {
                IPair<Guid, Guid> key = new Pair<Guid, Guid>(filterGUID, policyGUID);
                IMailFilterResult result;
                // An exact match on filter and policy is looked up first.
                if (_filterResults.TryGetValue(key, out result))
                {
                    return result;
                }

                // Falls back to the result stored with an empty policy GUID, meaning a result
                // common to all policies of that filter.
                key.Second = Guid.Empty;
                if (_filterResults.TryGetValue(key, out result))
                {
                    return result;
                }

                // A new empty result is returned when nothing is stored; it is not added to the
                // dictionary.
                return new MailFilterResult();
            }
        }
        #endregion

        #region SetFilterResult
        /// <summary>
        /// Setting the filter result for a given mail transaction (common for all instances of the filter).
        /// </summary>
        public void SetFilterResult(
            Guid filterGUID,
            Guid policyGUID,
            IMailFilterResult filterResult)
        {
            using (ReaderWriterLockManager manager = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Write))
            {
                IPair<Guid, Guid> key = new Pair<Guid, Guid>(filterGUID, policyGUID);
                if (!_filterResults.ContainsKey(key))
                {
                    _filterResults.Add(key, filterResult);
                }
                else
                {
                    // Replacing an entry does not dispose the earlier result; only
                    // ClearFilterResults disposes.
                    _filterResults[key] = filterResult;
                }
            }
        }
        #endregion

        #region ClearFilterResults
        /// <summary>
        /// Clears all previous filter decisions for this mail transaction.
        /// </summary>
        public void ClearFilterResults()
        {
            ReaderWriterLockManager manager = new ReaderWriterLockManager(
                SyncObject, ReaderWriterLockTypeEnum.Write);
            try
            {
                // Results are disposed as well as removed, so callers must not keep references to
                // them after clearing.
                foreach (IMailFilterResult result in _filterResults.Values)
                {
                    result.Dispose();
                }
                _filterResults.Clear();
            }
            finally
            {
                manager.Dispose();
            }
        }
        #endregion

        /// <summary>
        /// clears all the data
        /// </summary>
        public void Clear()
        {
            DisposeData();
            // _filterResults is null only after Dispose, so this guards calling Clear on a
            // disposed instance.
            if (_filterResults != null)
            {
                ClearFilterResults();
            }
            _senderData = new MailFilterSenderData();
            // Requires a client endpoint; on an instance without one this throws.
            _senderData.SenderIPAddress = _clientIPEndPoint.Address;
            _ehloReceived = false;
        }
        
        private void DisposeData()
        {
            if (_rfc822 != null)
            {
                _rfc822.Dispose();
                _rfc822 = null;
            }

            if (_mail != null)
            {
                _mail.Dispose();
                _mail = null;
            }

            // Unlike the constructor, this leaves MailFrom null instead of "<>" until AddMailFrom
            // or a load sets it.
            _mailFrom = null;

            if (_reportEmailData != null)
            {
                _reportEmailData.Dispose();
                _reportEmailData = null;
            }
        }
        #endregion

        #region ExDisposable Members
        protected override void Dispose(bool disposing)
        {
            // Call Dispose on children if disposing.
            if (disposing)
            {
                DisposeData();
                _receipients = null;
                _filterResults = null;
            }

            // The base releases the synchronization lock, so it runs after local data that may be
            // guarded by it.
            base.Dispose(disposing);
        }
        #endregion

        #region Internal Static Fields
        /// <summary>
        /// Determine to obfuscate the transaction files or not.
        /// </summary>
        internal static bool Obfuscate =
            InitializeObfuscate("Inbound", OBFUSCATE);
        #endregion    

        #region Private Fields
        #region _inboundTransactionID
        /// <summary>
        /// Unique ID for this transaction.
        /// </summary>
        private long _inboundTransactionID;
        #endregion

        #region Received and processed by server

        /// <summary>
        /// Raw RFC822 representation of mail content.
        /// </summary>
        private IASCIIStringBuffer _rfc822;

        /// <summary>
        /// Aggregated client information.
        /// </summary>
        private IPEndPoint _clientIPEndPoint;

        /// <summary>
        /// Optional client name.
        /// </summary>
        private string _clientName;

        /// <summary>
        /// Cached version of rfc822 data for transaction.
        /// </summary>
        private IInboundMail _mail;
        #endregion

        #region Filterlevel info

        /// <summary>
        /// Holds information data about report email recipients etc. for this mail transaction.
        /// </summary>
        private MailGatewayReportEmailData _reportEmailData;
        #endregion

        /// <summary>
        /// Sender data to be used by IMailFilter (possibility to unit test).
        /// </summary>
        private MailFilterSenderData _senderData = new MailFilterSenderData();

        /// <summary>
        /// List of receipients for the transported mail.
        /// </summary>
        private List<string> _receipients = new List<string>();

        /// <summary>
        /// Has the remote client sent EHLO.
        /// </summary>
        private bool _ehloReceived;

        /// <summary>
        /// Local time from system when instatiated.
        /// </summary>
        private DateTime _receiveTime = DateTime.Now;
        #endregion

        /// <summary>
        /// Per mail and policy filter result
        /// </summary>
        /// <remarks>Use synchronization object when reading/writing</remarks>
        private Dictionary<IPair<Guid, Guid>, IMailFilterResult> _filterResults =
            new Dictionary<IPair<Guid, Guid>, IMailFilterResult>();
    }
}
