/*
 * Outbound-direction blocked-delivery action with its own module GUID. It treats the user passed
 * in as the sender instead of looking one up from the mail.
 */
using System;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.UserDirectory;

namespace PellaLor.Common.Policy.PolicyAction.BlockedDelivery.Outbound
{
	public sealed class BlockedDeliveryPolicyAction : BlockedDeliveryPolicyActionBase
	{
		internal const string SW_MODULE_GUID = "{5AC3A79D-640A-44D7-95F2-FBB75CA91120}";


		public BlockedDeliveryPolicyAction()
			: base(new BlockedDeliveryPolicyActionInformationProvider(MailDirectionEnum.Outbound, SW_MODULE_GUID))
		{
		}

		#region Overrides

		#region Internal

		/// <summary>
		/// Returns the given user unchanged, so the sender is whatever user the caller supplies for
		/// the transaction.
		/// </summary>
		protected override IPluginUser GetSenderUser(IPluginUser user, IMailTransaction transaction)
		{
			return user;
		}

		#endregion

		#region Public

		public override Guid ModuleGUID
		{
			get
			{
				return new Guid(SW_MODULE_GUID);
			}
		}

		public override bool PluginAdmin
		{
			get
			{
				return true;
			}
		}

		#endregion

		#endregion
	}
}
