/*
 * Returns the dump-to-file action's texts by ID from the CommonPolicyActionDumpToFile section,
 * passing the matching built-in entry to TextResource.GetText. The dialog uses IDs 3 to 5 for its
 * path field. Two synthetic IDs split the administration description at its first pipe into a
 * header and a body.
 */
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Policy.PolicyAction.DumpToFile
{
	internal static class DumpToFileStoreTextResource
	{
		internal const string TEXT_SECTION = "CommonPolicyActionDumpToFile";
		internal const int TextIDModuleFullName = 0;
		internal const int TextIDModuleDescription = 1;
		internal const int TextIDAdministrationDescription = 2;

		internal const int TextIDDirectoryPathWatermarkText = 3;
		internal const int TextIDDirectoryToStoreEmailsIn = 4;
		internal const int TextIDInvalidPath = 5;

		/// <summary>
		/// int.MinValue and the next value stay clear of TEXT's indices 0 to 5; only the switch
		/// below handles them.
		/// </summary>
		internal const int TextIDDescriptionHeader = int.MinValue;
		internal const int TextIDDescription = TextIDDescriptionHeader + 1;

		internal static readonly string[] TEXT = new string[]
		{
			// [0] TextIDModuleFullName
			"PellaLor Dump E-mail to File Store Policy Action",

			// [1] TextIDModuleDescription
			"Saves the e-mail as a file on the server",

			// [2] TextIDAdministrationDescription
			"|STRONG|Dump E-mail to File Store Policy|/STRONG|When an e-mail has been processed by PellaLor, the e-mail can be stored in the filesystem for external investigation / processing.",

			// [3] TextIDDirectoryPathWatermarkText
			"Enter the path of the directory to store e-mails in",

			// [4] TextIDDirectoryToStoreEmailsIn
			"Directory to store e-mails in",

			// [5] TextIDInvalidPath
			"Please enter a valid path",
		};

		internal static string GetText(int languageID, int textID)
		{
			switch (textID)
			{
				case TextIDDescriptionHeader:
					// Only {0}, filled with nothing, and {1}, the pipe that marks the split, are
					// supplied, so a text that uses {2} makes string.Format throw. For example,
					// "{0}Head{1}Body" yields "Head" here and "Body" in the case below. A text
					// without a pipe makes Substring throw on index -1.
					string formattedText = string.Format(
						TextResource.GetText(languageID, TEXT_SECTION, TextIDAdministrationDescription, TEXT[TextIDAdministrationDescription]),
						string.Empty,
						"|");
					int index = formattedText.IndexOf('|');
					return formattedText.Substring(0, index);
				case TextIDDescription:
					string formattedText2 = string.Format(
						TextResource.GetText(languageID, TEXT_SECTION, TextIDAdministrationDescription, TEXT[TextIDAdministrationDescription]),
						string.Empty,
						"|");
					int index2 = formattedText2.IndexOf('|');
					return formattedText2.Substring(index2 + 1);
				default:
					return TextResource.GetText(
						languageID,
						TEXT_SECTION,
						textID,
						TEXT[textID]);
			}
		}
	}
}
