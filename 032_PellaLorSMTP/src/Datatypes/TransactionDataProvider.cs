namespace PellaLor.SMTP.Datatypes
{
    using System;
    using System.Text.RegularExpressions;
    using PellaLor.Common.IO;

    /// <summary>
    /// Provides methods for storing, loading and deleting transaction data.
    /// </summary>
    internal static class TransactionDataProvider
    {
        /// <summary>
        /// Stores the next inbound transaction ID.
        /// </summary>
        private static long _nextInboundTransactionID;

        /// <summary>
        /// Stores the next outbound transaction ID.
        /// </summary>
        private static long _nextOutboundTransactionID;

        /// <summary>
        /// Initializes static members of the TransactionDataProvider class.
        /// </summary>
        static TransactionDataProvider()
        {
            // Both counters restart at 0 each time the process starts. IDs are unique only within
            // one process lifetime.
            _nextInboundTransactionID = 0;
            _nextOutboundTransactionID = 0;
        }

        /// <summary>
        /// Retrieves the next outbound transaction ID.
        /// </summary>
        /// <returns>The next outbound transaction ID.</returns>
        public static long GetNextOutboundTransactionID()
        {
            // Increment returns the new value, so subtracting 1 hands out the value before it.
            // Calls return 0, 1, 2… with no duplicates across threads.
            long storedNextOutboundTransactionID = System.Threading.Interlocked.Increment(ref _nextOutboundTransactionID) - 1;
            return storedNextOutboundTransactionID;
        }

        /// <summary>
        /// Creates an object containing outbound transaction data that has been
        /// previously stored.
        /// </summary>
        /// <param name="transactionGUID">The GUID of the transaction to load.</param>
        /// <param name="sourceDirectory">Specifies the source directory of the transaction data.</param>
        /// <returns>An OutboundTransactionData object containing the loaded data, 
        /// or null of no previously stored data could be found.</returns>
        public static IOutboundTransactionData LoadOutboundTransactionData(Guid transactionGUID, string sourceDirectory)
        {
            OutboundTransactionData txnData = new OutboundTransactionData();
            // The mail file is loaded only if the transaction file loaded. If either fails, the
            // object is disposed and the caller gets null, never a half-loaded object.
            if (!txnData.LoadTransactionFromStore(CreateTransactionStoragePath(sourceDirectory, transactionGUID) ) ||
                !txnData.LoadMailFromStore(CreateMailStoragePath(sourceDirectory, transactionGUID) ))
            {
                txnData.Dispose();
                txnData = null;
            }
            return txnData;
        }

        /// <summary>
        /// Stores the specified outbound transaction data in a previously specified directory.
        /// </summary>
        /// <param name="transaction">An instance of "OutboundTransactionData" containing the transaction
        /// data which is to be stored.</param>
        /// <param name="destinationPath">Specifies the destination path where the transaction data is to be stored</param>
        /// <returns>true if the transaction data was successfully stored, else false.</returns>
        /// <remarks>It is the responsibility of the caller to update the transaction data using UpdateOutboundTransactionData.</remarks>
        public static bool StoreOutboundTransactionData(IOutboundTransactionData transaction, string destinationPath)
        {
            // The transaction must be an OutboundTransactionData. Any other implementation makes
            // "as" yield null, and the next call throws.
            OutboundTransactionData outTransactionData = transaction as OutboundTransactionData;

            // Save the mail _before_ saving the transaction in order to avoid the transaction being
            // found and loaded while the mail is being saved.
            if (outTransactionData.SaveMailToStore(CreateMailStoragePath(destinationPath, transaction.TransactionGUID)))
            {
                // The .dat file is written only after the .wrk file was saved, so this method
                // never leaves a transaction without its mail.
                return outTransactionData.SaveTransactionToStore(CreateTransactionStoragePath(destinationPath, transaction.TransactionGUID));
            }

            return false;
        }

        /// <summary>
        /// Updates transaction data that has previously been stored.
        /// </summary>
        /// <param name="transaction">Specifies the OutboundTransactionData object which is to be updated with the current data.</param>
        /// <param name="sourcePath">Specifies the directory of the stored transaction data.</param>
        /// <returns>True in case of success, false in case of error.</returns>
        public static bool UpdateOutboundTransactionData(IOutboundTransactionData transaction, string sourcePath)
        {
            // The transaction must be an OutboundTransactionData. Only the .dat file is rewritten.
            // The .wrk mail file is left as stored.
            OutboundTransactionData outTransactionData = transaction as OutboundTransactionData;

            // Save the updated transaction data.
            outTransactionData.SaveTransactionToStore(CreateTransactionStoragePath(sourcePath, transaction.TransactionGUID));

            return true;
        }

        /// <summary>
        /// Deletes previously stored transaction data from the file system.
        /// </summary>
        /// <param name="transaction">The IOutboundTransactionData instance specifying the transaction data
        /// to delete.</param>
        /// <param name="sourceDirectory">Specifies the source directory.</param>
        public static bool DeleteOutboundTransactionData(IOutboundTransactionData transaction, string sourceDirectory)
        {
            // The transaction file is removed first, so a scan for stored transactions does not
            // find one whose mail is already gone.
            FileHelper.FileDelete(CreateTransactionStoragePath(sourceDirectory, transaction.TransactionGUID));
            FileHelper.FileDelete(CreateMailStoragePath(sourceDirectory, transaction.TransactionGUID));

            return true;
        }

        /// <summary>
        /// Moves a stored transaction and transaction data from one directory to another.
        /// </summary>
        /// <param name="transaction">An IOutboundTransactionData instance specifying the 
        /// transaction and transaction data to be moved.</param>
        /// <param name="sourceDirectory">Specifies the source directory.</param>
        /// <param name="destinationDirectory">Specifies the destination directory.</param>
        public static bool MoveOutboundTransactionData(IOutboundTransactionData transaction, string sourceDirectory, string destinationDirectory)
        {
            // The mail moves before the transaction file, so the .dat appears in the destination
            // only once its .wrk is there. This is the same order as storing.
            FileHelper.FileMove(CreateMailStoragePath(sourceDirectory, transaction.TransactionGUID),
                CreateMailStoragePath(destinationDirectory,  transaction.TransactionGUID) );

            FileHelper.FileMove(CreateTransactionStoragePath(sourceDirectory, transaction.TransactionGUID),
                CreateTransactionStoragePath(destinationDirectory, transaction.TransactionGUID));

            return true;
        }

        /// <summary>
        /// Retrieves the next inbound transaction ID.
        /// </summary>
        /// <returns>The next inbound transaction ID.</returns>
        public static long GetNextInboundTransactionID()
        {
            // Same scheme as the outbound counter: the first call returns 0. Inbound and outbound
            // counters are independent.
            long storedNextInboundTransactionID = System.Threading.Interlocked.Increment(ref _nextInboundTransactionID) - 1;
            return storedNextInboundTransactionID;
        }

        /// <summary>
        /// Creates an object containing inbound transaction data that has been
        /// previously stored.
        /// </summary>
        /// <param name="transactionGUID">The GUID of the transaction to load.</param>
        /// <param name="sourceDirectory">Specifies the source directory of the transaction data.</param>
        /// <returns>An InboundTransactionData object containing the loaded data, 
        /// or null of no previously stored data could be found.</returns>
        public static IInboundTransactionData LoadInboundTransactionData(Guid transactionGUID, string sourceDirectory)
        {
            InboundTransactionData txnData = new InboundTransactionData();
            // Same rule as outbound loading: the caller gets a fully loaded object or null.
            if (!txnData.LoadTransactionFromStore(CreateTransactionStoragePath(sourceDirectory, transactionGUID) ) ||
                !txnData.LoadMailFromStore(CreateMailStoragePath(sourceDirectory, transactionGUID) ))
            {
                txnData.Dispose();
                txnData = null;
            }
            return txnData;
        }

        /// <summary>
        /// Stores the specified inbound transaction data in a previously specified directory.
        /// </summary>
        /// <param name="transaction">An instance of "InboundTransactionData" containing the transaction
        /// data which is to be stored.</param>
        /// <param name="destinationPath">Specifies the destination path where the transaction data is to be stored</param>
        /// <returns>true if the transaction data was successfully stored, else false.</returns>
        /// <remarks>It is the responsibility of the caller to update the transaction data using UpdateInboundTransactionData.</remarks>
        public static bool StoreInboundTransactionData(IInboundTransactionData transaction, string destinationPath)
        {
            // The transaction must be an InboundTransactionData, or the save call below throws on
            // null.
            InboundTransactionData inTransactionData = transaction as InboundTransactionData;

            // Save the mail _before_ saving the transaction in order to avoid the transaction being
            // found and loaded while the mail is being saved.
            if (inTransactionData.SaveMailToStore(CreateMailStoragePath(destinationPath, transaction.TransactionGUID) ))
            {
                // Written only when the mail save succeeded, as in the outbound case.
                return inTransactionData.SaveTransactionToStore(CreateTransactionStoragePath(destinationPath, transaction.TransactionGUID) );
            }

            return false;
        }

        /// <summary>
        /// Updates inbound transaction data that has previously been stored.
        /// </summary>
        /// <param name="transaction">Specifies the IInboundTransactionData object which is to be updated with the current data.</param>
        /// <param name="sourcePath">Specifies the directory of the stored transaction data.</param>
        /// <returns>True in case of success, false in case of error.</returns>
        public static bool UpdateInboundTransactionData(IInboundTransactionData transaction, string sourcePath)
        {
            InboundTransactionData inTransactionData = transaction as InboundTransactionData;

            // Save the updated transaction data.
            inTransactionData.SaveTransactionToStore(CreateTransactionStoragePath(sourcePath, transaction.TransactionGUID) );

            return true;
        }

        /// <summary>
        /// Deletes previously stored transaction data from the file system.
        /// </summary>
        /// <param name="transaction">Specifies the IInboundTransactionData instance specifying the transaction data
        /// to delete.</param>
        /// <param name="sourceDirectory">Specifies the source directory.</param>
        public static bool DeleteInboundTransactionData(IInboundTransactionData transaction, string sourceDirectory)
        {
            // Transaction file first, then mail, as in the outbound delete.
            FileHelper.FileDelete(CreateTransactionStoragePath(sourceDirectory, transaction.TransactionGUID) );
            FileHelper.FileDelete(CreateMailStoragePath(sourceDirectory, transaction.TransactionGUID) );

            return true;
        }

        /// <summary>
        /// Moves a stored transaction and transaction data from one directory to another.
        /// </summary>
        /// <param name="transaction">An IInboundTransactionData instance specifying the
        /// transaction and transaction data to be moved.</param>
        /// <param name="sourceDirectory">Specifies the source directory.</param>
        /// <param name="destinationDirectory">Specifies the destination directory.</param>
        public static bool MoveInboundTransactionData(IInboundTransactionData transaction, string sourceDirectory, string destinationDirectory)
        {
            // Mail first, then transaction file, so the .dat never arrives in the destination
            // before its .wrk.
            FileHelper.FileMove(CreateMailStoragePath(sourceDirectory, transaction.TransactionGUID),
                CreateMailStoragePath(destinationDirectory,  transaction.TransactionGUID) );
            FileHelper.FileMove(CreateTransactionStoragePath(sourceDirectory, transaction.TransactionGUID),
                CreateTransactionStoragePath(destinationDirectory, transaction.TransactionGUID) );

            return true;
        }

        /// <summary>
        /// Creates the path to the transaction data from the specified directory and GUID.
        /// </summary>
        /// <param name="directory">Specifies the directory relative to which the path is retrieved.</param>
        /// <param name="transactionGUID">Specifies the transaction to retrieve the path for.</param>
        /// <returns>A string containing the path to the transaction data.</returns>
        public static string CreateTransactionStoragePath(string directory, Guid transactionGUID)
        {
            // The GUID is written in the default hyphenated form. Example: directory C:\q gives
            // C:\q\3f2a9c1e-5b7d-4e8a-9c0b-1d2e3f4a5b6c.dat.
            return System.IO.Path.Combine(directory, transactionGUID.ToString() + ".dat");
        }

        /// <summary>
        /// Creates the path to the mail data from the specified directory and GUID.
        /// </summary>
        /// <param name="directory">Specifies the directory relative to which the path is retrieved.</param>
        /// <param name="transactionGUID">Specifies the transaction to retrieve the path for.</param>
        /// <returns>A string containing the path to the mail data.</returns>
        public static string CreateMailStoragePath(string directory, Guid transactionGUID)
        {
            // Shares the file stem with the .dat path, so both files of a transaction differ only
            // in extension.
            return System.IO.Path.Combine(directory, transactionGUID.ToString() + ".wrk");
        }

        /// <summary>
        /// Retrieves the GUID of a transaction based on the storage path for
        /// its mail file.
        /// </summary>
        /// <param name="path">Specifies the path to retrieve the source transaction GUID from.</param>
        /// <returns>The source transaction GUID; Guid.Empty if no GUID could be retrieved.</returns>
        public static Guid GetTransactionGuidFromStoragePath(string path)
        {
            // A backslash must come before the GUID and ".wrk" after it, so a bare file name or a
            // forward-slash path returns Guid.Empty. The pattern allows any letter, and a non-hex
            // letter makes new Guid throw FormatException.
            Regex                                       regex   = new Regex(@".*?\\([0-9A-Za-z]{8}-[0-9A-Za-z]{4}-[0-9A-Za-z]{4}-[0-9A-Za-z]{4}-[0-9A-Za-z]{12})\.wrk", RegexOptions.Compiled);
            Match                                       m       = regex.Match(path);
            if (!m.Success)
            {
                return Guid.Empty;
            }

            return new Guid(m.Groups[1].Value);
        }

        /// <summary>
        /// Retrieves the GUID of a transaction based on the name of the
        /// mail data file.
        /// </summary>
        /// <param name="filename">The name of the file to retrieve the GUID from.</param>
        /// <returns>The source transaction GUID; Guid.Empty if no GUID could be retrieved.</returns>
        public static Guid GetTransactionGuidFromStorageFileName(string filename)
        {
            // No directory separator is needed here, and the match may start anywhere in the name.
            // A non-hex letter in the match makes new Guid throw.
            Regex                                       regex   = new Regex(@"([0-9A-Za-z]{8}-[0-9A-Za-z]{4}-[0-9A-Za-z]{4}-[0-9A-Za-z]{4}-[0-9A-Za-z]{12})\.wrk", RegexOptions.Compiled);
            Match                                       m       = regex.Match(filename);
            if (!m.Success)
            {
                return Guid.Empty;
            }

            return new Guid(m.Groups[1].Value);
        }
    }
}
