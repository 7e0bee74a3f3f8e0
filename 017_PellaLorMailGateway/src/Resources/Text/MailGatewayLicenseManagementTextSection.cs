/*
 * Supplies the license-management messages: built-in English strings indexed by the TextID
 * constants, looked up per language in the "SMTPLicenseManagement" section. The white-label
 * product name is filled in, while count placeholders are left for the caller to format.
 */
using PellaLor.Common.Datatypes;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.UserDirectory;
using PellaLor.Common;
using PellaLor.Common.Policy;

namespace PellaLor.MailGateway.Resources.Text
{
	internal static class MailGatewayLicenseManagementTextSection
	{
		private const string TEXT_SECTION = "SMTPLicenseManagement";

		internal const int TextIDLicenseKeyError = 0;
        internal const int TextIDLicenseKeyErrorSPAMEnabledMailboxes = 1;
        internal const int TextIDLicenseKeyErrorVIRUSEnabledMailboxes = 2;
        internal const int TextIDDisabledSPAMEnabledMailboxes = 3;
        internal const int TextIDDisabledVIRUSEnabledMailboxes = 4;
        internal const int TextIDDisableService = 5;

        /// <summary>
        /// The order must match the TextID constants, since GetText indexes this array by textID;
        /// an ID outside 0 to 5 throws IndexOutOfRangeException.
        /// </summary>
        private static readonly string[] TEXT = new string[]
		{
			"License key error",
            "The |SOLUTION NAME| has |NUMBER| spam enabled mailboxes, but only |NUMBER| spam mailbox licenses",
            "The |SOLUTION NAME| has |NUMBER| antivirus enabled mailboxes, but only |NUMBER| antivirus mailbox licenses",
            "Due to missing licenses |SOLUTION NAME| has disabled spam filtering on |NUMBER| mailboxes",
            "Due to missing licenses |SOLUTION NAME| has disabled antivirus filtering on |NUMBER| mailboxes",
            "Due to continual missing licenses |SOLUTION NAME| has blocked all filtering services"
		};

		internal static string GetText(int textID)
		{
			// Uses the default language of the global user group.
			int languageID = ((IObjectProvider<IUsergroupDirectory>)ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>(true)).Current.Usergroups.GetUsergroup(PluginUsergroupConstants.GLOBAL_USERGROUPID).DefaultLanguageID;
			return GetText(textID, languageID);
		}

		internal static string GetText(int textID, int languageID)
		{
			// The English string from TEXT is passed as the default for this lookup.
			string localizedText = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
			switch (textID)
			{
				case TextIDLicenseKeyErrorSPAMEnabledMailboxes:
				case TextIDLicenseKeyErrorVIRUSEnabledMailboxes:
					// Format argument 0 receives the product name, while arguments 1 and 2 receive
					// the literal "{0}" and "{1}". A text using {0}, {1} and {2} therefore comes
					// back with its counts renumbered to {0} and {1}, ready for a second
					// string.Format.
					return string.Format(localizedText, WhitelabelConfiguration.ProductName, "{0}", "{1}");
				case TextIDDisabledSPAMEnabledMailboxes:
				case TextIDDisabledVIRUSEnabledMailboxes:
					// These texts have only one count, so {1} becomes {0}.
					return string.Format(localizedText, WhitelabelConfiguration.ProductName, "{0}");
                case TextIDDisableService:
                    return string.Format(localizedText, WhitelabelConfiguration.ProductName);
                default:
					// The license key error text is returned unformatted.
					return localizedText;
			}
		}
	}
}
