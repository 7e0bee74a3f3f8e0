using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Policy.PolicyAction.Quarantine
{
	/// <summary>
	/// Texts of the quarantine action and of its service, looked up in the language files with the
	/// texts below as fallbacks.
	/// </summary>
	internal static class QuarantinePolicyActionTextResource
	{
		internal const string TEXT_SECTION = "CommonPolicyActionQuarantine";

		/// <summary>
		/// The text IDs of the action's name and description.
		/// </summary>
		internal static class ID
		{
			internal const int ModuleFullName = (int)QuarantinePolicyActionTextIDEnum.MODULE_FULLNAME;
			internal const int ModuleDescription = (int)QuarantinePolicyActionTextIDEnum.MODULE_DESCRIPTION;
		}

		/// <summary>
		/// The index of each entry is its <see cref="QuarantinePolicyActionTextIDEnum"/> value.
		/// </summary>
		internal static readonly string[] TEXT = new string[]
		{
			// [0] MODULE_FULLNAME
			"PellaLor Quarantine E-mail Policy Action",
			// [1] MODULE_DESCRIPTION
			"Stores the e-mail in the quarantine of the recipient instead of delivering it",
			// [2] QUARANTINE_INTRO
			"The e-mails below were held back and stored in your quarantine.{0} {1}Open your quarantine{2} to see all of them.{3}",
			// [3] QUARANTINE_ENTRY_TEXT
			"Quarantined",
			// [4] QUARANTINE_UNBLOCK_TEXT
			"Release",
			// [5] QUARANTINE_SUBJECT
			"Quarantine report"
		};

		internal static string GetText(int languageID, int textID)
		{
			return TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
		}
	}
}
