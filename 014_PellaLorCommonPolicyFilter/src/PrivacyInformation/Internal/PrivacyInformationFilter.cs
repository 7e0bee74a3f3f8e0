/*
 * Binds the privacy-information filter to internal mail: the internal direction and this module's
 * GUID string go to its information provider, and ModuleGUID parses the same string on each call.
 */
using System;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Internal
{
    public sealed class PrivacyInformationFilter : PrivacyInformationFilterBase
    {
        internal const String SW_MODULE_GUID = "{1212946E-EF8D-42E1-AA3E-92227BB0C997}";

        public PrivacyInformationFilter()
            : base(new PrivacyInformationFilterInformationProvider(MailDirectionEnum.Internal, PrivacyInformationFilter.SW_MODULE_GUID))
        {
        }

        public override Guid ModuleGUID
        {
            get { return new Guid(SW_MODULE_GUID); }
        }
    }
}
