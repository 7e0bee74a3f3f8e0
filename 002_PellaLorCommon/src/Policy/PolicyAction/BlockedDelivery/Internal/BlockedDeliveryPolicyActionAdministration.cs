using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Common.Policy.PolicyAction.BlockedDelivery.Internal
{
    public sealed class BlockedDeliveryPolicyActionAdministration : BlockedDeliveryPolicyActionAdministrationBase
    {
        public BlockedDeliveryPolicyActionAdministration() : base() { }
        public BlockedDeliveryPolicyActionAdministration(ISettings settings) : base(settings) { }

        /// <summary>
        /// Defaults cover both incoming and outgoing mail directions.
        /// </summary>
        protected override ISettings CreateDefaultSettings()
        {
            // This module is only used for SMTP currently. Otherwise
            // please call the appropriate CreateDefaultSettings-method in
            // BlockedDeliveryPolicyActionSettings.
            return BlockedDeliveryPolicyActionSettings.CreateDefaultSettings(
                MailDirectionEnum.Incoming | MailDirectionEnum.Outgoing);
        }
    }
}
