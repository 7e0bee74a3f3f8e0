using System;
using PellaLor.Common;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Threading;

namespace PellaLor.Exchange.Processing
{
    /// <summary>
    /// The question the mail processor asks the IP address filter of a policy: whether the sender's address is on its
    /// whitelist. The filter lives in its plug-in assembly (Plugins\PellaLor.Common.Policy.Filter.dll), which this library
    /// cannot reference; it answers the question over the event pool, as its own IsIPAddressWhitelisted asks it.
    /// </summary>
    internal static class IPAddressFilter
    {
        private static readonly Guid MODULE_GUID = new Guid("{D82CD84B-A586-44bd-ABF1-7A6E6CC8FD61}");
        private const string EVENTTAG_IS_IPADDRESS_WHITELISTED = "IPADDRESSFILTER_IS_IPADDRESS_WHITELISTED";

        internal static bool IsIPAddressWhitelisted(Guid policyGuid, MailFilterSenderData senderData)
        {
            FeedbackObjectEventArgs args = new FeedbackObjectEventArgs(senderData);
            SolutionEventPool.Current.FireEvent(MailFilter.GetMailFilterEventTag(policyGuid, MODULE_GUID, EVENTTAG_IS_IPADDRESS_WHITELISTED), args);
            return args.FeedbackResult != null && (bool)args.FeedbackResult;
        }
    }
}
