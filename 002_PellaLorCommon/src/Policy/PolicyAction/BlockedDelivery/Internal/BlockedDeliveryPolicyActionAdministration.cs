using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Common.Policy.PolicyAction.BlockedDelivery.Internal
{
    public sealed class BlockedDeliveryPolicyActionAdministration : BlockedDeliveryPolicyActionAdministrationBase
    {
        public BlockedDeliveryPolicyActionAdministration() : base() { }
        public BlockedDeliveryPolicyActionAdministration(ISettings settings) : base(settings) { }

        /// <summary>
        /// The defaults of the internal mail direction, as the internal action creates them.
        /// </summary>
        protected override ISettings CreateDefaultSettings()
        {
            return BlockedDeliveryPolicyActionSettings.CreateDefaultSettings(MailDirectionEnum.Internal);
        }
    }
}
