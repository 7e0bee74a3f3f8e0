/*
 * Internal-direction blocked-delivery action. It passes its module GUID to an information provider
 * for internal mail and takes the sender from the mail's From address as a directory user.
 */
using System;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Net.Mail;

namespace PellaLor.Common.Policy.PolicyAction.BlockedDelivery.Internal
{
	public sealed class BlockedDeliveryPolicyAction : BlockedDeliveryPolicyActionBase
	{
		internal const string SW_MODULE_GUID = "{7F824AFC-DDCA-4000-BC5A-06D847B87363}";


		public BlockedDeliveryPolicyAction()
			: base(new BlockedDeliveryPolicyActionInformationProvider(MailDirectionEnum.Internal, SW_MODULE_GUID))
		{
		}

		#region Overrides

		#region Internal

		/// <summary>
		/// Ignores the user argument; the From address is converted and looked up through
		/// PluginHost.
		/// </summary>
		protected override IPluginUser GetSenderUser(IPluginUser user, IMailTransaction transaction)
		{
			return PluginHost.GetUser(MailStrategy.ConvertToEmailAddress(transaction.Mail.From.EmailAddress));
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
