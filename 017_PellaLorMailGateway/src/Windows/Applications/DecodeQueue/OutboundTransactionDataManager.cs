/*
 * The outbound counterpart to the inbound manager: it copies the sender, recipients, UTC creation
 * time, routing setting, transaction type and GUID for display. It reloads the full transaction
 * from a queue folder only when GetEml or Export is called. The flag given at construction picks
 * the current or legacy loader on each call. Exceptions are caught, and the loaded data is
 * disposed in finally.
 */
using System;
using System.Collections.Generic;

using PellaLor.Common.IO;
using PellaLor.Common.Net.Mail;

using PellaLor.MailGateway.Net.Routing;

namespace PellaLor.MailGateway.Windows.Applications.DecodeQueue
{
    sealed class OutboundTransactionDataManager
    {
        private readonly bool _useLegacyLoad;
        private readonly string _mailFrom;
        /// <summary>
        /// Holds the same List instance as the source data, not a copy.
        /// </summary>
        private readonly List<string> _mailTo;
        private readonly DateTime _utcCreateTime;
        private readonly Guid _transactionGuid;
        private readonly RoutingSettingEnum _routingSettings;
        private readonly Processing.Transaction.OutboundTransactionTypeEnum _transactionType;

        internal OutboundTransactionDataManager(Processing.Transaction.OutboundTransactionData transactionData, bool useLegacyLoad)
        {
            _useLegacyLoad = useLegacyLoad;
            _mailFrom = transactionData.MailFrom;
            _mailTo = transactionData.MailTo;
            _utcCreateTime = transactionData.UtcCreateTime;
            _routingSettings = transactionData.RoutingSetting;
            _transactionType = transactionData.TransactionType;
            _transactionGuid = transactionData.TransactionGUID;
        }

        public string MailFrom { get { return _mailFrom; } }
        public List<string> MailTo { get { return _mailTo; } }
        public DateTime UtcCreateTime { get { return _utcCreateTime; } }
        public Guid TransactionGuid { get { return _transactionGuid; } }
        public RoutingSettingEnum RoutingSetting { get { return _routingSettings; } }
        public Processing.Transaction.OutboundTransactionTypeEnum TransactionType { get { return _transactionType; } }

        internal string GetEml(string queuePath)
        {
            Processing.Transaction.OutboundTransactionData otd = null;
            try
            {
                // Each call reloads the transaction from queuePath, so a file changed on disk
                // since construction is read as it is now.
                otd = !_useLegacyLoad
                    ? Processing.Transaction.TransactionDataProvider.LoadOutboundTransactionData(_transactionGuid, queuePath)
                    : Processing.Transaction.TransactionDataProvider.Legacy_LoadOutboundTransactionData(_transactionGuid, queuePath);

                if (otd != null)
                {
                    // The string is taken before the finally block disposes otd.
                    return otd.Mail.Eml.ToString();
                }
            }
            catch
            {
                ;
            }
            finally
            {
                if (otd != null)
                {
                    otd.Dispose();
                    otd = null;
                }
            }

            // Returned when the loader gives null or any exception was caught, so callers cannot
            // tell which happened.
            return "FAILED TO LOAD";
        }

        internal void Export(string queuePath, string exportPath)
        {
            Processing.Transaction.OutboundTransactionData otd = null;
            try
            {
                otd = !_useLegacyLoad
                    ? Processing.Transaction.TransactionDataProvider.LoadOutboundTransactionData(_transactionGuid, queuePath)
                    : Processing.Transaction.TransactionDataProvider.Legacy_LoadOutboundTransactionData(_transactionGuid, queuePath);

                if (otd != null)
                {
                    var eml = otd.Mail;

                    // Writes the loaded data to exportPath with StoreOutboundTransactionData; any
                    // failure here is caught and nothing is returned.
                    Processing.Transaction.TransactionDataProvider.StoreOutboundTransactionData(otd, exportPath);
                }
            }
            catch
            {
                ;
            }
            finally
            {
                if (otd != null)
                {
                    otd.Dispose();
                    otd = null;
                }
            }
        }
    }
}
