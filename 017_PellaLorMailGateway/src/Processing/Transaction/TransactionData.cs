using System;
using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.IO;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Threading;

namespace PellaLor.MailGateway.Processing.Transaction
{
    /// <summary>
    /// Common ancestor for all transaction data classes.
    /// </summary>
    internal abstract class TransactionData : ExDisposable
    {
        #region Protected Constructors
        /// <summary>
        /// Default constructor.
        /// </summary>
        protected TransactionData()
            : this(null)
        {
        }

        /// <summary>
        /// Additional constructor to initialize property MailFrom.
        /// </summary>
        /// <param name="mailFrom">Envelope parameter MAIL FROM</param>
        protected TransactionData(string mailFrom)
        {
            // A null sender is stored as "<>", the SMTP null reverse-path, so MailFrom is never
            // null after construction.
            _mailFrom = mailFrom ?? "<>";
            _transactionGUID = Guid.NewGuid();
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~TransactionData()
        {
            Dispose(false);
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Synchronization object for transaction data locking.
        /// </summary>
        public IReaderWriterLock SyncObject
        {
            get { return _syncObject; }
        }

        /// <summary>
        /// A unique ID.
        /// </summary>
        public Guid TransactionGUID
        {
            get { return _transactionGUID; }
        }

        /// <summary>
        /// Envelope parameter MAIL FROM.
        /// </summary>
        /// <remarks>
        /// Property MailFrom is initialized in the constructor,
        /// therefore it does not require a synchronization lock.
        /// </remarks>
        public string MailFrom
        {
            get { return _mailFrom; }
        }

        /// <summary>
        /// Returns the unique ID for this transaction as allocated
        /// from a continously increasing counter.
        /// </summary>
        public abstract long InboundTransactionID { get; }
        #endregion

        #region ExDisposable Members
        /// <summary>
        /// Disposes internal data in class.
        /// </summary>
        /// <param name="disposing">Used to identify if disposing has been requested</param>
        protected override void Dispose(bool disposing)
        {
            // Only the managed lock is released, and only on an explicit Dispose; a finalizer call
            // leaves it alone because it may already have been finalized.
            if (disposing && _syncObject != null)
            {
                _syncObject.Dispose();
                // Clearing the field makes a second Dispose call a no-op and makes SyncObject
                // return null afterwards.
                _syncObject = null;
            }
        }
        #endregion

        #region Protected Static Properties
        /// <summary>
        /// Encoding used when storing transactions.
        /// </summary>
        protected static readonly System.Text.Encoding StorageEncoding = System.Text.Encoding.UTF8;
        #endregion

        #region Protected Static Methods
        /// <summary>
        /// Determine to obfuscate the transaction files or not.
        /// If defaultValue is true, transactions are obfuscated by default.
        /// </summary>
        /// <param name="directionDirective">Directory prefix</param>
        /// <param name="defaultValue">Default value if no configuration exists</param>
        /// <returns>True if transactions should be obfuscated, otherwise false</returns>
        protected static bool InitializeObfuscate(string directionDirective, bool defaultValue)
        {
            // The configuration file name comes from the AppSettings key "ConfigurationFile",
            // resolved against the configuration directory.
            string filename = System.IO.Path.Combine(
                                            Configuration.ConfigurationPath,
                                            Configuration.AppSettings["ConfigurationFile"]);
            if (FileHelper.FileExists(filename))
            {
                using (ConfigurationFileManager reader = new ConfigurationFileManager(filename))
                {
                    // Takes the first "SMTPServer" section and, within it, the first section named
                    // by directionDirective, such as "Inbound".
                    var root = reader.GetSection("SMTPServer")[0].GetSection(directionDirective)[0];
                    return root.GetBoolean("Obfuscate", defaultValue);
                }
            }
            return defaultValue;
        }
        #endregion

        #region Protected Fields
        /// <summary>
        /// Envelope parameter MAIL FROM.
        /// </summary>
        protected string _mailFrom;

        /// <summary>
        /// Transaction GUID.
        /// </summary>
        protected Guid _transactionGUID = Guid.Empty;
        #endregion

        #region Private Fields
        /// <summary>
        /// Synchronization agent.
        /// </summary>
        private IReaderWriterLock _syncObject = new ReaderWriterLock();
        #endregion
    }
}
