/*
 * Keeps an inbound transaction's header fields for display, together with its GUID and load mode.
 * GetEml and Export reload the full transaction from a queue folder on each call, using the legacy
 * or current loader. Any exception is caught: GetEml then returns "FAILED TO LOAD" and Export does
 * nothing. The loaded data is disposed in finally on every path.
 */
using System;
using System.Collections.Generic;

using PellaLor.Common.IO;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Plugin.v1.Client.Filter;


namespace PellaLor.MailGateway.Windows.Applications.DecodeQueue
{
    sealed class InboundTransactionDataManager
    {
        private readonly bool _useLegacyLoad;
        private readonly string _mailFrom;
        /// <summary>
        /// Holds the same List instance as the source data, so changes made through either one are
        /// seen by both.
        /// </summary>
        private readonly List<string> _recipients;
        private readonly MailFilterSenderData _senderData;
        private readonly DateTime _receiveTime;
        private readonly Guid _transactionGuid;

        internal InboundTransactionDataManager(Processing.Transaction.InboundTransactionData transactionData, bool useLegacyLoad)
        {
            _useLegacyLoad = useLegacyLoad;
            _mailFrom = transactionData.MailFrom;
            _recipients = transactionData.Recipients;
            _senderData = transactionData.SenderData;
            _receiveTime = transactionData.ReceiveTime;
            _transactionGuid = transactionData.TransactionGUID;
        }

        public string MailFrom { get { return _mailFrom; } }
        public List<string> Recipients { get { return _recipients; } }
        public MailFilterSenderData SenderData { get { return _senderData; } }
        public DateTime ReceiveTime { get { return _receiveTime; } }
        public Guid TransactionGuid { get { return _transactionGuid; } }

        internal string GetEml(string queuePath)
        {
            Processing.Transaction.InboundTransactionData itd = null;
            try
            {
                // The flag passed at construction picks between the current loader and the legacy
                // loader.
                itd = !_useLegacyLoad
                    ? Processing.Transaction.TransactionDataProvider.LoadInboundTransactionData(_transactionGuid, queuePath)
                    : Processing.Transaction.TransactionDataProvider.Legacy_LoadInboundTransactionData(_transactionGuid, queuePath);

                if (itd != null)
                {
                    // The text is taken before finally disposes itd, so the returned string is
                    // still usable afterwards.
                    return itd.Mail.Eml.ToString();
                }
            }
            catch
            {
                ;
            }
            finally
            {
                if (itd != null)
                {
                    itd.Dispose();
                    itd = null;
                }
            }

            // Reached both when the loader returns null and when any exception was caught.
            return "FAILED TO LOAD";
        }

        internal void Export(string queuePath, string exportPath)
        {
            Processing.Transaction.InboundTransactionData itd = null;
            try
            {
                itd = !_useLegacyLoad
                    ? Processing.Transaction.TransactionDataProvider.LoadInboundTransactionData(_transactionGuid, queuePath)
                    : Processing.Transaction.TransactionDataProvider.Legacy_LoadInboundTransactionData(_transactionGuid, queuePath);

                if (itd != null)
                {
                    var eml = itd.Mail;

                    // The transaction is written with StoreInboundTransactionData whichever loader
                    // read it.
                    Processing.Transaction.TransactionDataProvider.StoreInboundTransactionData(itd, exportPath);
                }
            }
            catch
            {
                ;
            }
            finally
            {
                if (itd != null)
                {
                    itd.Dispose();
                    itd = null;
                }
            }
        }
    }
}
