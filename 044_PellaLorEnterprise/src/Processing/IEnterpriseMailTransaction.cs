/*
 * Extends the mail transaction with enterprise details of one message: envelope sender, sender IP,
 * direction, a numeric transaction ID, sender filter data and a signature byte array.
 */
using System.Net;

using PellaLor.Common.Datatypes;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Policy;

namespace PellaLor.Enterprise.Processing
{
    public interface IEnterpriseMailTransaction : IMailTransaction
    {
        string MailFrom { get; }
        IPAddress SenderIPAddress { get; }
        
        MailDirectionEnum MailDirection { get; }
        long TransactionID { get; }

        bool MailHasBeenExplitlySet { get; }

        MailFilterSenderData SenderData { get; }

        byte[] MailSignature { get; }
    }
}
