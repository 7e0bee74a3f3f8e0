using System;

namespace PellaLor.SMTP.Administration.Controls.Data
{
	public sealed partial class RepeaterAdvancedPolicyActions
	{
		/// <summary>
		/// Raised when the configuration of a policy action range is clicked, with the range's GUID.
		/// </summary>
		public delegate void PolicyActionRangeConfigurationClicked(Guid policyActionRangeGuid);
	}
}
