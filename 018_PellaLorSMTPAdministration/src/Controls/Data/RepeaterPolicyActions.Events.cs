using System;

namespace PellaLor.SMTP.Administration.Controls.Data
{
	public sealed partial class RepeaterPolicyActions
	{
		/// <summary>
		/// Raised when a policy action of a range is clicked, with the range's and the action's GUIDs.
		/// </summary>
		public delegate void PolicyActionClick(Guid policyActionRangeGuid, Guid policyActionGuid);
	}
}
