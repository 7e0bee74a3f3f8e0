/*
 * Supplies the Forward action's UI strings by numeric ID, looking each up in the
 * "CommonPolicyActionForwardEmail" text section with the matching TEXT entry as fallback. Two
 * sentinel IDs instead split the administration description at its first '|' into a header and a
 * body.
 */
using System;

using PellaLor.Common.Threading;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Policy.PolicyAction.Forward
{
  #region class ForwardEmailTextResource

  /// <summary>
  /// Provides text resources for ForwardEmail.
  /// </summary>
  internal static class ForwardEmailTextResource
  {
    internal const string TEXT_SECTION = "CommonPolicyActionForwardEmail";

    /// <summary>
    /// IDs 0 to 6 double as indexes into TEXT, so a new ID needs a TEXT entry at the same position.
    /// </summary>
    internal const int TextIDModuleFullName = 0;
    internal const int TextIDModuleDescription = 1;
    internal const int TextIDAdministrationDescription = 2;
    internal const int TextIDEnterAnEmailAddressToForwardTo = 3;
    internal const int TextIDInvalidEmailAddress = 4;
    internal const int TextIDEmailAddress = 5;
    internal const int TextIDScanForwardedEmails = 6;

    /// <summary>
    /// Sentinel IDs sit at Int32.MinValue so they can never clash with a TEXT index.
    /// </summary>
    internal const int TextIDDescriptionHeader = Int32.MinValue;
    internal const int TextIDDescription = Int32.MinValue + 1;

    internal static readonly string[] TEXT = new string[]
    {
      "PellaLor Forward E-mail Policy Action",
      "Forwards the e-mail to another recipient",
      "|STRONG|Forward E-mail Policy|/STRONG|This policy will forward the e-mail to another external or internal recipient.|BR|This can be used alone or in conjunction with the Delete E-mail Policy to forward e-mails to a spam mailbox and stop delivery to the original recipient.",
      "Enter an e-mail address to forward to",
      "Invalid e-mail address",
      "E-mail address",
      "Scan forwarded e-mails"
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
            // Placeholders {0}, {1} and {2} in the looked-up text become an empty string, a '|'
            // separator and "<br/><br/>"; the header is everything before the first '|'. The
            // built-in text has no placeholders and starts with '|', so pos is 0 and the header is
            // "". If no '|' is present, IndexOf returns -1 and Substring(0, -1) throws.
            string headerAndDescription = String.Format(TextResource.GetText(languageID, TEXT_SECTION, TextIDAdministrationDescription, TEXT[TextIDAdministrationDescription]), String.Empty, "|", "<br/><br/>");
            int pos = headerAndDescription.IndexOf('|');
            return headerAndDescription.Substring(0, pos);
          }

        case TextIDDescription:
          {
            string headerAndDescription = String.Format(TextResource.GetText(languageID, TEXT_SECTION, TextIDAdministrationDescription, TEXT[TextIDAdministrationDescription]), String.Empty, "|", "<br/><br/>");
            int pos = headerAndDescription.IndexOf('|');
            // The body is everything after the first '|'; when none is found pos + 1 is 0 and the
            // whole text is returned.
            return headerAndDescription.Substring(pos + 1);
          }

        default:
          // TEXT[textID] is evaluated before the lookup, so any ID outside 0 to 6 throws
          // IndexOutOfRangeException even if the resource section has that text.
          return TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
      }
    }
  }
  #endregion  
}
