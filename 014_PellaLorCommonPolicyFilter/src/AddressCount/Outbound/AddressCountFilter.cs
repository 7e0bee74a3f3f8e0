/*
 * Outbound-direction address count filter that passes one shared provider, built with
 * MailDirectionEnum.Outbound and this GUID, to the base class.
 */
using System;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Common.Policy.Filter.AddressCount.Outbound
{
    public sealed class AddressCountFilter : AddressCountFilterBase
    {
        /// <summary>
        /// Also listed by AddressCountFilterDialog.ModuleGuids.
        /// </summary>
        internal static readonly Guid MODULE_GUID = new Guid("{937EE118-526A-48BD-B40F-99609D8FDA9B}");
        private static readonly AddressCountFilterInformationProvider _informationProvider
            = new AddressCountFilterInformationProvider(MailDirectionEnum.Outbound, MODULE_GUID);

        public AddressCountFilter()
            : base(_informationProvider)
        {
        }

        
        public override Guid ModuleGUID
        {
            get { return MODULE_GUID; }
        }
    }
}
