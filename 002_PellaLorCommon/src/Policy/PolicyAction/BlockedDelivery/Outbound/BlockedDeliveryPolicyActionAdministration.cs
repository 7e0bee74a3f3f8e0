using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.Policy.PolicyAction.BlockedDelivery;



namespace PellaLor.Common.Policy.PolicyAction.BlockedDelivery.Outbound
{
	/// <summary>
	/// Administrationinterface for the plugin: OutboundBlockedDeliveryPolicyAction
	/// </summary>
	public sealed class BlockedDeliveryPolicyActionAdministration : BlockedDeliveryPolicyActionAdministrationBase
	{
		/// <summary>
		/// Default constructor
		/// </summary>
		public BlockedDeliveryPolicyActionAdministration() : base() { }

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="settings"></param>
		public BlockedDeliveryPolicyActionAdministration(ISettings settings) : base(settings) { }


		/// <see cref="BasePluginAdministration"/>
		protected override ISettings CreateDefaultSettings()
		{
			// The default settings differ from other blocked delivery panels only in the outbound
			// mail direction.
			return BlockedDeliveryPolicyActionSettings.CreateDefaultSettings(MailDirectionEnum.Outbound);
		}
	}
}
