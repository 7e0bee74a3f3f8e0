/*
 * Shared base for the inbound transactions; its recipients are ProcessingTransactionKnownUser
 * entries. It lets a caller order those recipients by policy, and then fetch the mail filter
 * settings of every recipient user in a single host call.
 */
namespace PellaLor.Exchange.Processing.Transaction
{
    using System;
    using PellaLor.Common.Plugin.v1;
    using PellaLor.Common.Plugin.v1.Client.Filter;
    using PellaLor.Common.Plugin.v1.Server;
    using PellaLor.Common.Policy.PolicyAction;
    using PellaLor.Enterprise.Platform.IIS.SMTP.Datatypes;

    internal class InboundProcessingTransactionBase : ProcessingTransactionBase<ProcessingTransactionKnownUser>, IInboundProcessingTransactionBase
    {
        protected InboundProcessingTransactionBase(Sender sender, int recipientCount, MailDirectionEnum mailDirection, IPolicyActionPostProcessingEmailManipulationManager policyActionPostProcessingEmailManipulationManager)
            : base(sender, recipientCount, mailDirection, policyActionPostProcessingEmailManipulationManager)
        {
        }

        /// <summary>
        /// List.Sort uses ProcessingTransactionKnownUser.CompareTo, which orders recipients by
        /// User.PolicyGUID. The sort is not stable, so recipients sharing a policy may change their
        /// order; each entry's Index field is kept as it was.
        /// </summary>
        public void SortByPolicy()
        {
            _recipientList.Sort();
        }

        /// <summary>
        /// The user IDs are collected in the list's current order, so calling SortByPolicy first
        /// gives them in policy order. With no recipients, an empty array is passed to the host.
        /// </summary>
        public MailFilterUserSettingsMap[] GetRecipientsUserSettingsMapList()
        {
            int count = _recipientList.Count;
            Guid[] userIDList = new Guid[count];
            for (int i = 0; i != count; i++)
            {
                userIDList[i] = GetRecipient(i).User.UniqueID;
            }
            return PluginHost.Current.GetMailFilterUsersSettings(userIDList);
        }
    } // end of internal class InboundProcessingTransactionBase : ProcessingTransactionBase<ProcessingTransactionKnownUser>, IInboundProcessingTransactionBase
} // end of namespace PellaLor.Exchange.Processing.Transaction
