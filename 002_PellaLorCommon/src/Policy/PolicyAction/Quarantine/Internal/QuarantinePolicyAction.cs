using System;

namespace PellaLor.Common.Policy.PolicyAction.Quarantine.Internal
{
    public sealed class QuarantinePolicyAction : QuarantinePolicyActionBase
    {
        /// <summary>
        /// The same string is passed to the information provider and parsed by ModuleGUID, so both
        /// report the same internal/outbound module identity.
        /// </summary>
        private const String SW_MODULE_GUID = "{61871871-6795-4E5E-BFBB-C3D4F62E51D7}";
        
        /// <summary>
        /// Initializes a new instance of the QuarantinePolicyAction class
        /// for internal and outbound mail, identified by the module GUID.
        /// </summary>
        public QuarantinePolicyAction()
            : base(new QuarantinePolicyActionInformationProvider(PellaLor.Common.Plugin.v1.MailDirectionEnum.InternalOutbound, SW_MODULE_GUID))
        { }

        /// <summary>
        /// Obtains the unique GUID of the action.
        /// </summary>
        public override System.Guid ModuleGUID { get { return new Guid(SW_MODULE_GUID); } }

    }
}
