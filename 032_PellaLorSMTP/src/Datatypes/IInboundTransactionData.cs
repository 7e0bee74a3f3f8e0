/*
 * Declares the state of one inbound SMTP transaction: sender data, client endpoint and name,
 * receive time, whether EHLO arrived, the recipients, the mail direction and a content buffer. It
 * also keeps filter results keyed by filter and policy GUID. Clear resets the transaction, and
 * ReadyForData and IsInboundComplete are read-only flags that the implementation derives.
 */
using System;
using System.Collections.Generic;
using System.Net;

using PellaLor.Common;
using PellaLor.Common.IO;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Policy;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Net.Distributed.Messaging;
using PellaLor.Common.Threading;

using PellaLor.SMTP.Net.Mail;
using PellaLor.SMTP.Diagnostics;

namespace PellaLor.SMTP.Datatypes
{
    public interface IInboundTransactionData : ITransactionData, IExDisposable
    {
        MailFilterSenderData SenderData { get;	}
        DateTime ReceiveTime { get; }
        IPEndPoint ClientIPEndPoint { get; }
        String ClientName { get; set; }
        Boolean EhloReceived { get; set; }
        Boolean ReadyForData { get; }
        List<String> Recipients { get; }
        MailDirectionEnum MailDirection { get; set; }
        Boolean IsInboundComplete { get; }
        void SetContent(PellaLor.Common.Datatypes.IASCIIStringBuffer content);
        PellaLor.Common.Datatypes.IASCIIStringBuffer GetContent();
        IInboundMail Mail { get; }
        void Clear();
        Boolean AddMailFrom(String emailAddr);
        void AddReceipient(String emailAddr);
        Boolean AcceptRecipient(String emailAddr);
        /// <summary>
        /// Results are stored and read per pair of filter GUID and policy GUID, so one filter can
        /// hold separate results under different policies.
        /// </summary>
        IMailFilterResult GetFilterResult(Guid filterGUID, Guid policyGUID);
        void SetFilterResult(Guid filterGUID, Guid policyGUID, IMailFilterResult filterResult);
        void ClearFilterResults();
    }
}
