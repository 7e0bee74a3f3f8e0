/*
 * Extends a processing transaction for inbound mail with sorting by policy and per-recipient
 * filter user settings.
 */
using PellaLor.Common.Plugin.v1.Client.Filter;


namespace PellaLor.Exchange.Processing.Transaction
{
    internal interface IInboundProcessingTransactionBase : IProcessingTransaction
    {
        void SortByPolicy();
        MailFilterUserSettingsMap[] GetRecipientsUserSettingsMapList();
    }
}
