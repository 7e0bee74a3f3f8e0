/*
 * Inbound-direction delete action. The GUID literal appears in the constructor, in ModuleGUID and
 * in the delete dialog's ModuleGuids, so all three copies must stay identical.
 */
using System;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Common.Policy.PolicyAction.Delete.Inbound
{
	public sealed class DeletePolicyAction : DeletePolicyActionBase
	{
		public DeletePolicyAction() : base(
			new DeletePolicyActionInformationProvider(MailDirectionEnum.Inbound, @"{B6D085B0-8DF7-4676-9E9D-5E3508084651}"))
		{
		}

		#region Overrides

		public override Guid ModuleGUID
		{
			get
			{
				return new Guid(@"{B6D085B0-8DF7-4676-9E9D-5E3508084651}");
			}
		}

		#endregion
	}
}
