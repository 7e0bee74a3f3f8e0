/*
 * Returns the delete action's texts by ID from the CommonPolicyActionDelete section, passing the
 * matching built-in entry to TextResource.GetText. Two synthetic IDs split the administration
 * description at its first pipe into a header and a body for the configuration dialog. All other
 * IDs are returned without formatting.
 */
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Policy.PolicyAction.Delete
{
	internal static class DeletePolicyActionTextResource
	{
		internal const string TEXT_SECTION = @"CommonPolicyActionDelete";
		internal const int TextIDModuleFullName = 0;
		internal const int TextIDModuleDescription = 1;
		internal const int TextIDAdministrationDescription = 2;

		/// <summary>
		/// The names the action's administration control gives the texts above.
		/// </summary>
		internal static class Index
		{
			internal const int PolicyAction_DeleteActionName = TextIDModuleFullName;
			internal const int PolicyAction_DeleteActionDescription = TextIDModuleDescription;
			internal const int PolicyAction_Delete_PageDescription = TextIDAdministrationDescription;
		}

		/// <summary>
		/// int.MinValue and the next value stay clear of TEXT's indices 0 to 2; only the switch
		/// below handles them.
		/// </summary>
		internal const int TextIDDeleteHeader = int.MinValue;
		internal const int TextIDDeleteDescription = TextIDDeleteHeader + 1;

		internal static readonly string[] TEXT = new string[]
		{
		// [0] TextIDModuleFullName
		"PellaLor Delete E-mail Policy Action",

		// [1] TextIDModuleDescription
		"Deletes the e-mail and stops further processing",

		// [2] TextIDAdministrationDescription
		"|STRONG|Delete E-mail Policy|/STRONG|This policy will immediately delete the e-mail and stop further processing.|BR|This can be used alone or in conjunction with the Forward E-mail Policy to forward e-mails to a spam mailbox and stop delivery to the original recipient.|BR|No parameters are available for this policy.",
		};

		internal static string GetText(int languageID, int textID)
		{
			switch (textID)
			{
				case TextIDDeleteHeader:
					// Fills {0} with nothing, {1} with the pipe that marks the split, and {2} and
					// {3} with paragraph breaks. For example, "{0}Head{1}A{2}B" yields "Head" here
					// and "A<br/><br/>B" in the case below. Without a pipe, IndexOf returns -1 and
					// Substring throws.
					string formattedText = string.Format(
						TextResource.GetText(languageID, TEXT_SECTION, TextIDAdministrationDescription, TEXT[TextIDAdministrationDescription]),
						string.Empty,
						"|",
						"<br/><br/>",
						"<br/><br/>");
					int index = formattedText.IndexOf('|');
					return formattedText.Substring(0, index);

				case TextIDDeleteDescription:
					string formattedText2 = string.Format(
						TextResource.GetText(languageID, TEXT_SECTION, TextIDAdministrationDescription, TEXT[TextIDAdministrationDescription]),
						string.Empty,
						"|",
						"<br/><br/>",
						"<br/><br/>");
					int index2 = formattedText2.IndexOf('|');
					return formattedText2.Substring(index2 + 1);

				// No formatting on this path; an ID outside 0 to 2 throws on TEXT[textID].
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
