/*
 * Supplies the default English captions for the mailbox statistics grid under the text section
 * "EnterpriseDataGridMailboxesStatistics". Each TextID constant is an index into TEXT, so the
 * constants and the array entries must keep the same order.
 */
namespace PellaLor.Enterprise.Administration.Resources.Text {
    using System;
    using PellaLor.Common.Resources.Text;
    using PellaLor.Enterprise.Resources.Text;

    internal static class DataGridMailboxesStatisticsTextResources {
        private const String TEXT_SECTION = "EnterpriseDataGridMailboxesStatistics";

        internal const Int32 TextIDTotal = 0;
        internal const Int32 TextIDTop10ProcessingMailboxes = 1;
        internal const Int32 TextIDTop10BlockingMailboxes = 2;
        internal const Int32 TextIDTop10IgnoringMailboxes = 3;
        internal const Int32 TextIDTopProcessingMailboxes = 4;
        internal const Int32 TextIDTopBlockingMailboxes = 5;
        internal const Int32 TextIDTopIgnoringMailboxes = 6;
        internal const Int32 TextIDUnknownUser = 7;

        private static readonly String[] TEXT = new String[] {
            "Total",
            "Top 10 processing mailboxes",
            "Top 10 blocking mailboxes",
            "Top 10 ignoring mailboxes",
            "Top processing mailboxes",
            "Top blocking mailboxes",
            "Top ignoring mailboxes",
            "Unknown user"
        };

        /// <summary>
        /// The ID indexes TEXT before the resource lookup, so an ID outside 0 to 7 throws
        /// IndexOutOfRangeException. The array entry is handed to TextResource together with the
        /// section and ID.
        /// </summary>
        internal static String GetText(Int32 languageID, Int32 textID) {
            return TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
        }
    }
}
