using PellaLor.Common.Policy.PolicyAction;

namespace PellaLor.Enterprise.Administration.Pages.Configuration.Policies.JSON
{
	/// <summary>
	/// Available options for copying new ranges.
	/// </summary>
	public enum PolicyRangeCopyOptionsTypeEnum
	{
		/// <summary>
		/// The numeric values are sent by the client, so changing them breaks requests already in
		/// use.
		/// </summary>
		CopyFromDefault = 1,
		CopyFromExisting = 2,
		CopyFromFilter = 3
	}
}
