using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Policy.PolicyAction.SendNDR
{
	/// <summary>
	/// Texts of the send-NDR action, looked up in the language files with the texts below as
	/// fallbacks; the index of each entry is its text ID.
	/// </summary>
	internal static class SendNDRPolicyActionTextResource
	{
		internal const string TEXT_SECTION = "CommonPolicyActionSendNDR";

		internal static readonly string[] TEXT = new string[]
		{
			// [0] module full name
			"PellaLor Send NDR Policy Action",
			// [1] module description
			"Sends a non-delivery report to the sender of the e-mail",
			// [2] administration description
			"This policy sends a non-delivery report (NDR) to the sender of the e-mail. %reason% in the message is replaced with the reason the e-mail was caught.",
			// [3] message label
			"Message of the non-delivery report"
		};

		internal static string GetText(int languageID, int textID)
		{
			return TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
		}
	}
}
