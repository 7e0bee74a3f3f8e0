/*
 * Declares the data an SMTP event sink reports about a mail: the mail as TMailDataType and as
 * bytes with its length, the report state, three address lists each with its count, and total and
 * unknown recipient counts. The lists have no setter, so they can only be filled through the list
 * each getter returns.
 */
using System.Collections.Generic;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.Client.Toolbar;
using PellaLor.Enterprise.Platform.IIS.SMTP.IPC;

namespace PellaLor.Enterprise.Platform.IIS.SMTP.Datatypes
{
    public interface IEventSinkExtendedSMTPFilteringReportEmailData<TMailDataType>
    {
        TMailDataType MailData { get; set; }
        int MailDataLength { get; }
        byte[] MailDataAsBytes { get; set; }

        ExtendedSMTPFilteringStateEnum ReportState { get; set; }

        int GreylistingOriginalRecipientAddressesCount { get; }
        List<string> GreylistingOriginalRecipientAddresses { get; }

        int HoneypotOriginalRecipientAddressesCount { get; }
        List<string> HoneypotOriginalRecipientAddresses { get; }

        int SuppressNDREmailAddressesCount { get; }
        List<string> SuppressNDREmailAddresses { get; }

        int TotalRecipientCount { get; set; }
        int UnknownRecipientCount { get; set; }
    }
}
