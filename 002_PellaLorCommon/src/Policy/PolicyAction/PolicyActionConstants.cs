/*
 * Ordering values for the policy actions, one per action, spaced 1000 apart from 1000 upward;
 * blocked delivery sits just below them at 999, and DKIM signing at int.MaxValue, above every
 * other int.
 */
namespace PellaLor.Common.Policy.PolicyAction
{
	/// <summary>
	/// PolicyActionConstants
	/// </summary>
	static class PolicyActionConstants
	{
		internal const int BlockedDeliveryActionOrder = 999;

		internal const int DumpToFileActionOrder = 1000;

		internal const int AddHeaderActionOrder = 2000;

		internal const int SendNDRActionOrder = 3000;

		internal const int PrefixSubjectActionOrder = 4000;

		internal const int QuarantinePolicyActionOrder = 5000;

		internal const int ForwardEmailActionOrder = 6000;

		internal const int DeleteActionOrder = 7000;

		internal const int SignaturePolicyActionOrder = 8000;

		internal const int DKIMSignaturePolicyActionOrder = int.MaxValue;
	}
}
