/*
 * Supplies the mail gateway's texts to the shared diagnostics page, which asks for each label
 * through these overrides with a language ID. Most overrides read one entry from the help
 * diagnostics text resources by a fixed index. The page header comes from the menu definition
 * resources instead. Both exchange diagnostics hooks return false with a null output, reporting
 * that no such tab text or panel exists here.
 */
using System;
using PellaLor.Enterprise.Administration.Pages.Help.Diagnostics;
using PellaLor.MailGateway.Administration.Resources.Text;

namespace PellaLor.MailGateway.Administration.Pages.Help.Diagnostics {
	/// <summary>Implements the diagnostics page.</summary>
	internal sealed class MailGatewayDiagnosticsPageHandler : EnterpriseDiagnosticsPageHandler {
		#region Constructors

		/// <summary>Create an instance of this class.</summary>
		internal MailGatewayDiagnosticsPageHandler() : base() {}

		#endregion

		#region Methods and Properties

		/// <summary>Gets the send test spam email tab text.</summary>
		/// <param name="languageID">The language ID.</param>
		/// <returns>Returns the send test spam email tab text.</returns>
		protected override String GetSendTestSpamEmailTabText(Int32 languageID) {
			// Index 0 is also used by GetTestSpamEmailSendTitle, so the tab and the send title
			// show the same text.
			return MailGatewayHelpDiagnosticsTextResources.GetText(languageID, 0);
		}

		/// <summary>Tries to get the exchange diagnostics tab text.</summary>
		/// <param name="languageID">The language ID.</param>
		/// <param name="phrase">Outputs the phrase if it exists.</param>
		/// <returns>Returns a boolean value indicating whether the exchange diagnostics tab text was found.</returns>
		protected override Boolean TryGetExchangeDiagnosticsTabText(Int32 languageID, out String phrase) {
			// A false result with a null phrase reports that this page has no exchange diagnostics
			// tab text.
			phrase = null;
			return false;
		}

		/// <summary>Tries to get the exchange diagnostics panel.</summary>
		/// <param name="languageID">The language ID.</param>
		/// <param name="content">The content (if it exists).</param>
		/// <returns>Returns a boolean value indicating whether the exchange diagnostics template was found.</returns>
		protected override Boolean TryGetExchangeDiagnosticsPanel(Int32 languageID, out String content) {
			// As with the tab text, a false result with null content reports that there is no
			// exchange diagnostics panel.
			content = null;
			return false;
		}

		/// <summary>Gets the send test spam mail description.</summary>
		/// <param name="languageID">The language ID.</param>
		/// <returns>Returns the send test spam mail description.</returns>
		protected override String GetSendTestSpamMailDescription(Int32 languageID) {
			// Entries 0, 1, 2, 3, 5 and 6 of these resources are used across this class; entry 4
			// is not read here.
			return MailGatewayHelpDiagnosticsTextResources.GetText(languageID, 3);
		}

		/// <summary>Gets the choose existing user.</summary>
		/// <param name="languageID">The language ID.</param>
		/// <returns>Returns the choose existing user.</returns>
		protected override String GetChooseExistingUser(Int32 languageID) {
			// Entry 1 supplies the label for choosing an existing user.
			return MailGatewayHelpDiagnosticsTextResources.GetText(languageID, 1);
		}

		/// <summary>Gets the send test spam email.</summary>
		/// <param name="languageID">The language ID.</param>
		/// <returns>Returns the send test spam email.</returns>
		protected override String GetSendTestSpamEmail(Int32 languageID) {
			// Entry 2 supplies the send test spam email text.
			return MailGatewayHelpDiagnosticsTextResources.GetText(languageID, 2);
		}

		/// <summary>Gets the test spam email send message.</summary>
		/// <param name="languageID">The language ID.</param>
		/// <returns>Returns the test spam email send message.</returns>
		protected override String GetTestSpamEmailSendMessage(Int32 languageID) {
			// Entry 6 supplies the message shown for a sent test spam email.
			return MailGatewayHelpDiagnosticsTextResources.GetText(languageID, 6);
		}

		/// <summary>Gets the test spam email send tsitle.</summary>
		/// <param name="languageID">The language ID.</param>
		/// <returns>Returns the test spam email send tsitle.</returns>
		protected override String GetTestSpamEmailSendTitle(Int32 languageID) {
			// This reuses entry 0, the same text as the tab, for the title of the sent message.
			return MailGatewayHelpDiagnosticsTextResources.GetText(languageID, 0);
		}

		/// <summary>Gets the test spam email not filter enabled text.</summary>
		/// <param name="languageID">The language ID.</param>
		/// <returns>Returns the test spam email not filter enabled text.</returns>
		protected override String GetTestSpamEmailNotFilterEnabled(Int32 languageID) {
			// Entry 5 supplies the text for the case where the filter is not enabled.
			return MailGatewayHelpDiagnosticsTextResources.GetText(languageID, 5);
		}

		/// <summary>Gets the page header.</summary>
		/// <param name="languageID">The language ID.</param>
		/// <returns>Returns the page header.</returns>
		protected override String GetPageHeader(Int32 languageID) {
			// Unlike the other texts, the header is read through GetTextStatic from the menu
			// definition resources, at index 27.
			return MailGatewayMenuDefinitionTextResources.GetTextStatic(languageID, 27);
		}

		#endregion
	}
}
