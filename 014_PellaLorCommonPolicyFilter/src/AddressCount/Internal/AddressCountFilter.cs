/*
 * Internal-direction address count filter that passes one shared provider, built with
 * MailDirectionEnum.Internal and this GUID, to the base class.
 */
using System;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Common.Policy.Filter.AddressCount.Internal
{
    public sealed class AddressCountFilter : AddressCountFilterBase
    {
        /// <summary>
        /// Also listed by AddressCountFilterDialog.ModuleGuids.
        /// </summary>
        internal static readonly Guid MODULE_GUID = new Guid("{F7342D88-11AB-4380-8A85-F7A58DA67BE8}");
        private static readonly AddressCountFilterInformationProvider _informationProvider
            = new AddressCountFilterInformationProvider(MailDirectionEnum.Internal, MODULE_GUID);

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
