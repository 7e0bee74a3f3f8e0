/*
 * Supplies the default English captions for the mailbox data grids under
 * "EnterpriseDataGridMailboxes": three texts indexed by the TextID constants. The constants at the
 * end are aliases for the same three IDs, so callers with different naming schemes all resolve to
 * the same entries.
 */
namespace PellaLor.Enterprise.Administration.Resources.Text {
    using System;
    using PellaLor.Common.Resources.Text;
    using PellaLor.Enterprise.Resources.Text;

    public sealed class DataGridMailboxesTextResources : IEnterpriseTextSection {
        private const String TEXT_SECTION = "EnterpriseDataGridMailboxes";

        public const Int32 TextIDUsername = 0;
        public const Int32 TextIDEmailAddresses = 1;
        public const Int32 TextIDFullName = 2;

        private static readonly String[] TEXT = new String[] { 
            "Username",
            "E-mail addresses",
            "Full name"
        };

        /// <summary>
        /// The private constructor means no instance can be created from outside, leaving only the
        /// static members usable.
        /// </summary>
        private DataGridMailboxesTextResources() {
        }

        /// <summary>
        /// An ID outside 0 to 2 throws IndexOutOfRangeException when TEXT is indexed.
        /// </summary>
        public static String GetText(Int32 languageID, Int32 textID) {
            return TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
        }

        // the names the WebForms mailbox grids (DataGridMailboxesBase) give the captions
        public const Int32 Username = TextIDUsername;
        public const Int32 FullnameDisplayName = TextIDFullName;
        public const Int32 MailboxAddresses = TextIDEmailAddresses;
        // and the names the Exchange edition's extended SMTP filtering grid and dialog give them
        public const Int32 DataGridEmailAddresses = TextIDEmailAddresses;
        public static class TextID {
            public const Int32 DisplayNameTitle = TextIDFullName;
        }
    }
}
