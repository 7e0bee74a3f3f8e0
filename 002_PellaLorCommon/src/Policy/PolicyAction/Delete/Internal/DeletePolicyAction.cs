/*
 * Internal-direction delete action. Its GUID is written twice here and again in the delete
 * dialog's ModuleGuids, and every copy must match.
 */
using System;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Common.Policy.PolicyAction.Delete.Internal
{
	public sealed class DeletePolicyAction : DeletePolicyActionBase
	{
		public DeletePolicyAction() : base(
			new DeletePolicyActionInformationProvider(MailDirectionEnum.Internal, @"{628C94A8-4C19-4276-A69E-F0D4BFAC1D19}"))
		{
		}

		#region Overrides

		public override Guid ModuleGUID
		{
			get
			{
				return new Guid(@"{628C94A8-4C19-4276-A69E-F0D4BFAC1D19}");
			}
		}


		#endregion
	}
}
