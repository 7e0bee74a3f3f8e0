/*
 * Inbound SMTP greylisting filter that hands the decision to GreylistingFilterBase. It passes a
 * fixed module GUID and an information provider built for the inbound direction. The base result
 * is then mapped onto the generic mail filter response.
 */
using System;

using PellaLor.Common;
using PellaLor.Common.Algorithms.GreyListing.Service.Data;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.UserDirectory;

namespace PellaLor.Enterprise.Policy.Filter.Greylisting.Inbound
{
    public sealed class GreylistingFilter : GreylistingFilterBase, ISmtpMailFilter
    {
        /// <summary>
        /// Static initializers run in textual order, so MODULE_GUID is set before
        /// _informationProvider uses it. The string is a const, so it is available even earlier.
        /// </summary>
        private static readonly Guid MODULE_GUID = new Guid(SW_MODULE_GUID);
        private static readonly GreylistingFilterInformationProvider _informationProvider =
            new GreylistingFilterInformationProvider(MailDirectionEnum.Inbound, MODULE_GUID);

        internal const string SW_MODULE_GUID =
            "{F76C0803-E248-4EBF-B6BC-D0BB82A28635}";

        public GreylistingFilter()
            : base(_informationProvider)
        {

        }

        public override Guid ModuleGUID
        {
            get { return MODULE_GUID; }
        }

        public static GreyListingResultEnum ShouldGreylistInternal(Guid policyGuid, String mailTo,
            MailFilterSenderData senderData)
        {
            // Lets callers check a policy without an instance, always using this filter's module
            // GUID.
            return GreylistingFilterBase.ShouldGreylistInternal(
                policyGuid, MODULE_GUID, mailTo, senderData);
        }

        public MailFilterResponseEnum ShouldGreylist(
            IPluginUser user, IMailFilterUserSettings userSettings, MailFilterSenderData senderData)
        {
            // The user's primary SMTP address is the recipient passed to the check.
            var result = OnShouldGreylist(user.PrimarySMTPAddress, senderData);
            
            // Only Greylisted maps to Greylisted. Every other GreyListingResultEnum value yields
            // Ok.
            return (result != GreyListingResultEnum.Greylisted) ?
                MailFilterResponseEnum.Ok : MailFilterResponseEnum.Greylisted;
        }

        public bool MayGreylist
        {
            get { return true; }
        }

    }
}
