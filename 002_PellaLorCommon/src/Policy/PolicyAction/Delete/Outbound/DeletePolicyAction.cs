/*
 * Outbound-direction delete action. ModuleGUID returns a GUID parsed once into a static field,
 * while the constructor passes the same value as a string, so both must change together.
 */
using System;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Common.Policy.PolicyAction.Delete.Outbound
{
	public sealed class DeletePolicyAction : DeletePolicyActionBase
	{
		private static readonly Guid _moduleGuid = new Guid("{328F5172-542B-441C-B13C-A99D4B026CF0}");

		public DeletePolicyAction() : base(
			new DeletePolicyActionInformationProvider(MailDirectionEnum.Outbound, "{328F5172-542B-441C-B13C-A99D4B026CF0}"))
		{
		}

		#region Overrides

		public override Guid ModuleGUID
		{
			get
			{
				return _moduleGuid;
			}
		}

		#endregion
	}
}
