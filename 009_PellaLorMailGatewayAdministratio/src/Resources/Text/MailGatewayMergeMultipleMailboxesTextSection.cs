/*
 * Supplies the localized texts of the modal dialog for merging several mailboxes into one. Each
 * text ID is resolved through TextResource with the matching TEXT entry as default.
 */
using PellaLor.Common;
using PellaLor.Common.Resources.Text;
using PellaLor.MailGateway.Resources.Text;

namespace PellaLor.MailGateway.Administration.Resources.Text
{
    internal sealed class MailGatewayMergeMultipleMailboxesTextSection : IMailGatewayTextSection
    {
        private const string TEXT_SECTION = "MailGatewayModalDialogMergeMultipleMailboxes";

        internal const int TextIDMergeMailboxes = 0;
        internal const int TextIDMerge = 1;
        internal const int TextIDMailboxes = 2;
        internal const int TextIDMerging = 3;
        internal const int TextIDMailboxesTabDescription = 4;
        internal const int TextIDPrimaryMailboxTabDescription = 5;

        private static readonly string[] TEXT = new string[] { "Merge multiple mailboxes",
            "Merge mailboxes",
            "1. Mailboxes",
            "2. Primary mailbox",
            "Select which mailboxes that needs to be merged followed by a click on the \"Next\" button.",
            "Choose which mailbox that is the primary mailbox (used for login and e-mail notifications)."};

        /// <summary>
        /// With the constructor private, no instance can be created outside the class, so it is
        /// used only through its static members.
        /// </summary>
        private MailGatewayMergeMultipleMailboxesTextSection() { }

        internal static string GetText(int languageID, int textID)
        {
            // The ID indexes TEXT directly, so only 0–5 are valid; any other ID throws
            // IndexOutOfRangeException.
            return TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
        }
    }
}
