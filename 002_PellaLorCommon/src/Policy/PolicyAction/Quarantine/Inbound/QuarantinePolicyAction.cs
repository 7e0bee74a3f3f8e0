using System;

namespace PellaLor.Common.Policy.PolicyAction.Quarantine.Inbound
{
    public sealed class QuarantinePolicyAction : QuarantinePolicyActionBase
    {
        /// <summary>
        /// The same string is passed to the information provider and parsed by ModuleGUID, so both
        /// report the same inbound module identity.
        /// </summary>
        private const String SW_MODULE_GUID = "{724CF6BF-06F9-4398-A31F-493E39B0927F}";

        /// <summary>
        /// Initializes a new instance of the QuarantinePolicyAction class
        /// for inbound mail, identified by the module GUID.
        /// </summary>
        public QuarantinePolicyAction()
            : base(new QuarantinePolicyActionInformationProvider(PellaLor.Common.Plugin.v1.MailDirectionEnum.Inbound, SW_MODULE_GUID))
        { }

        /// <summary>
        /// Obtains the unique GUID of the action.
        /// </summary>
        public override System.Guid ModuleGUID
        {
            get { return new Guid(SW_MODULE_GUID); }
        }

    }
}
