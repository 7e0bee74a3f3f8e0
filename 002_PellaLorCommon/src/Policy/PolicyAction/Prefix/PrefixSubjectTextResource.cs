/*
 * Supplies the Prefix Subject action's UI strings by numeric ID from the
 * "CommonPolicyActionPrefixSubject" text section, falling back to the built-in TEXT array. Index
 * repeats the same IDs under other names, and two sentinel IDs split the administration
 * description at its first '|' into a header and a body.
 */
using System;

using PellaLor.Common.Threading;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Policy.PolicyAction.Prefix
{
  #region class PrefixSubjectTextResource

  /// <summary>
  /// Provides text resources for PrefixSubject.
  /// </summary>
  internal static class PrefixSubjectTextResource
  {
    internal const string TEXT_SECTION = "CommonPolicyActionPrefixSubject";

    /// <summary>
    /// Each ID is also the position of its fallback in TEXT, so IDs and array entries must stay
    /// aligned.
    /// </summary>
    internal const int TextIDModuleFullName = 0;
    internal const int TextIDModuleDescription = 1;
    internal const int TextIDAdministrationDescription = 2;
    internal const int TextIDPrefix = 3;
    internal const int TextIDEnterASubjectPrefix = 4;
    internal const int TextIDPleaseEnterASubjectPrefix = 5;

    /// <summary>
    /// The names the action's administration control gives the texts above.
    /// </summary>
    internal static class Index
    {
      /// <summary>
      /// These aliases hold the same values as the IDs above, so renumbering an ID also changes
      /// which text is returned under the alias.
      /// </summary>
      internal const int PolicyAction_PrefixSubject_Name = TextIDModuleFullName;
      internal const int PolicyAction_PrefixSubject_Description = TextIDModuleDescription;
      internal const int PolicyAction_PrefixSubject_PageDescription = TextIDAdministrationDescription;
      internal const int PolicyAction_PrefixSubject_PrefixText = TextIDPrefix;
      internal const int PolicyAction_PrefixSubject_WaterMark = TextIDEnterASubjectPrefix;
      internal const int PolicyAction_PrefixSubject_ErrorMsg = TextIDPleaseEnterASubjectPrefix;
    }

    /// <summary>
    /// Placed at Int32.MinValue so they never collide with a real TEXT index.
    /// </summary>
    internal const int TextIDDescriptionHeader = Int32.MinValue;
    internal const int TextIDDescription = Int32.MinValue + 1;

    internal static readonly string[] TEXT = new string[]
    {
      "PellaLor Prefix Subject Policy Action",
      "Prefix the e-mail's subject with a text",
      "|STRONG|Prefix Subject Policy|/STRONG|When an e-mail has been processed by PellaLor, the subject can be prefixed with a line of text (for example \"[SPAM]\", \"[CLEAN]\" etc.).",
      "Prefix",
      "Enter a subject prefix",
      "Please enter a subject prefix"
    };

    /// <summary>
    /// Get text.
    /// </summary>
    /// <param name="languageID">The language that should be returned.</param>
    /// <param name="textID">The text that should be returned.</param>
    /// <returns>Returns the text.</returns>
    internal static string GetText(int languageID,
                                   int textID)
    {
      switch (textID)
      {
        case TextIDDescriptionHeader:
          {
            // Only two format arguments are passed here: {0} becomes empty and {1} becomes '|'; a
            // looked-up text using {2} would make String.Format throw FormatException. The
            // built-in text starts with '|', so pos is 0 and the header comes back empty; with no
            // '|' at all, Substring(0, -1) throws.
            string headerAndDescription = String.Format(TextResource.GetText(languageID, TEXT_SECTION, TextIDAdministrationDescription, TEXT[TextIDAdministrationDescription]), String.Empty, "|");
            int pos = headerAndDescription.IndexOf('|');
            return headerAndDescription.Substring(0, pos);
          }

        case TextIDDescription:
          {
            string headerAndDescription = String.Format(TextResource.GetText(languageID, TEXT_SECTION, TextIDAdministrationDescription, TEXT[TextIDAdministrationDescription]), String.Empty, "|");
            int pos = headerAndDescription.IndexOf('|');
            // Everything after the first '|'; with no '|' at all pos is -1, so the whole text is
            // returned.
            return headerAndDescription.Substring(pos + 1);
          }

        default:
          // The fallback TEXT[textID] is indexed before the lookup runs, so IDs outside 0 to 5
          // throw IndexOutOfRangeException.
          return TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
      }
    }
  }
  #endregion  
}
