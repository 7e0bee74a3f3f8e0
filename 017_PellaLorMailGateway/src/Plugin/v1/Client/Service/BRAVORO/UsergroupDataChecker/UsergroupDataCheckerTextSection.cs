using PellaLor.Common.Resources.Text;


namespace PellaLor.MailGateway.Plugin.v1.Client.Service.BRAVORO.UsergroupDataChecker
{
	/// <summary>
	/// Provides the text resource section and text constants for PellaLor Usergroup Data Checker Service.
	/// </summary>
	internal static class UsergroupDataCheckerTextSection
	{
		#region Private Constructor

		/// <summary>
		/// Holds the text resource section for this service.
		/// </summary>
		private const string TEXT_SECTION = "SMTPUsergroupDataCheckerTextSection";

		#endregion

		#region Distinctive

		/// <summary>
		/// The text id of the module full name.
		/// </summary>
		internal const int TextIDModuleFullName = 0;

		/// <summary>
		/// The text id of the module description.
		/// </summary>
		internal const int TextIDModuleDescription = 1;

		/// <summary>
		/// The text id of the title for server domains.
		/// </summary>
		internal const int TextIDServerDomains = 2;

		/// <summary>
		/// The text id of the title for notification email addresses.
		/// </summary>
		internal const int TextIDNotificationAddresses = 3;

		/// <summary>
		/// Text array.
		/// </summary>
		private static readonly string[] TEXT = {
			"PellaLor Usergroup Data Checker Service",
			"Handles verification of various data for usergroups",
			"Server domains",
			"Notification addresses"
		};

		/// <summary>
		/// The text ids under the names the service and its information provider use.
		/// </summary>
		internal static class TextType
		{
			internal const int ModuleFullname = TextIDModuleFullName;
			internal const int ModuleDescription = TextIDModuleDescription;
		}

		#endregion

		#region Static Methods

		/// <summary>
		/// Gets a text from the text resource specified for this service.
		/// </summary>
		/// <param name="languageID">The ISO 639 language ID to get the text as.</param>
		/// <param name="textID">The ID of the text to get.</param>
		/// <returns>The text.</returns>
		internal static string GetText(int languageID, int textID)
		{
			// TEXT[textID] is the built-in English fallback when the resource has no entry for the
			// language. A textID outside 0 to 3 throws IndexOutOfRangeException before the
			// resource lookup runs, so a new ID needs a matching TEXT entry at the same index.
			string value = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
			return value;
		}

		#endregion
	}
}
